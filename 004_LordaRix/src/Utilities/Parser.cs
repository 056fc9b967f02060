using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;

namespace LordaRix.Utilities
{
    /// <summary>
    /// Reads LordaRix's command line and opens the redirector page for its context key with this
    /// PC's product values. Accepted: "&lt;key&gt; [/StateData]", or a "lordarix:" link carrying
    /// the same (as the registered URL scheme passes it, e.g. "lordarix://wcdispute/" or
    /// "lordarix:AudioCheckToVA%20/StateData"). With /StateData the PC state is added. Anything
    /// else opens the error window.
    /// </summary>
    public class Parser
    {
        const string RedirectorPage = "https://redirect.example/Common/npcRedirectorPage.asp";
        const string Scheme = "lordarix:";

        public void ParseArguments(string[] args)
        {
            if (args.Length == 1 && args[0].StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                args = Uri.UnescapeDataString(args[0].Substring(Scheme.Length)).Trim('/').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
            bool stateData = args.Length == 2 && string.Equals(args[1], "/StateData", StringComparison.OrdinalIgnoreCase);
            if (args.Length == 0 || args.Length > (stateData ? 2 : 1) || !Regex.IsMatch(args[0], "^[A-Za-z0-9_]+$"))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In The Parser of LordaRix, invalid arguments: " + string.Join(" ", args));
                }
                ShowError("LordaRix needs a context key: LordaRix.exe <key> [/StateData], or a lordarix:<key> link.");
                return;
            }

            PCStateData pc = new PCStateData();
            string language = SupportAssistantCommon.UILanguage;
            string url = RedirectorPage + "?PNumber=" + Uri.EscapeDataString(pc.GetProductNumber())
                + "&PName=" + Uri.EscapeDataString(pc.GetProductName())
                + "&Country=" + pc.CC
                + "&Lang=" + (language == "" ? pc.LC : language).Split('-')[0]
                + "&PL=" + pc.GetProductLineCode()
                + "&Context=" + args[0]
                + "&SerialNumber=" + Uri.EscapeDataString(pc.SerialNumber);
            if (stateData)
            {
                url += "&StateData=" + Uri.EscapeDataString(pc.State);
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In The Parser of LordaRix, opening " + url);
            }
            Process.Start(url);
        }

        // Kept apart from ParseArguments so that the window's WPF type is loaded only on this path.
        void ShowError(string message)
        {
            new ErrorWindow(message).Show();
        }
    }
}
