using System;
using System.Net;
using System.Text;
using System.Web;
using UninstallHPSA;

namespace InstallHPSA
{
    /// <summary>
    /// The results of one uninstall, sent online as a statistics report when the user opted in.
    /// </summary>
    internal class UninstallReport
    {
        private const string OnlineReportUrl = "http://support.example/helpandsupport/HPSAUninstall.html";

        internal string HPSAVersion { get; set; }
        internal string KeepPreferences { get; set; }
        internal bool keepPref_RegistryKeyRenameError { get; set; }
        internal bool keepPref_FolderRenameError { get; set; }
        internal bool ShortcutRemoveError { get; set; }
        internal bool SchedulerTaskRemoveError { get; set; }
        internal bool ActiveHealthTimeout { get; set; }
        internal bool RegistryKeyRemoveError { get; set; }
        internal bool UnregisterTaskbarError { get; set; }
        internal bool SupportFileRemoveError { get; set; }
        internal bool ApplicationFileremoveError { get; set; }

        /// <summary>
        /// Calls the report page with the results as its query; a 404 still counts as delivered.
        /// </summary>
        internal void SendHPSAUninstallReport()
        {
            // GetReportParameters already starts with "?", so plain concatenation forms the URL.
            string url = OnlineReportUrl + GetReportParameters();
            Program.LogMessage("uninstall report: " + url);
            try
            {
                WebRequest request = WebRequest.Create(url);
                // The wait for the response is bounded at 10 seconds.
                request.Timeout = 10000;
                request.GetResponse().Close();
            }
            catch (Exception ex)
            {
                // The page need not exist. A 404, matched by code or by text, shows the request
                // reached the server.
                if (ex.Message.Contains("404") || ex.Message.Contains("Not Found"))
                {
                    Program.LogMessage("uninstall report sent");
                }
                else
                {
                    Program.LogMessage("sending the uninstall report failed: " + ex.Message);
                }
            }
        }

        private string GetReportParameters()
        {
            var sbPara = new StringBuilder("?");
            // HPSAVer is left out entirely when the version is unknown, not sent empty.
            if (!string.IsNullOrEmpty(HPSAVersion))
            {
                sbPara.Append("HPSAVer=" + HttpUtility.UrlEncode(HPSAVersion) + "&");
            }
            sbPara.Append("KeepPref=" + KeepPreferences + "&");
            // Every flag is sent as 0 or 1, so each report carries the same fields.
            sbPara.Append("KPRegErr=" + Flag(keepPref_RegistryKeyRenameError) + "&KPFolderErr=" + Flag(keepPref_FolderRenameError) + "&");
            sbPara.Append("ShortcutErr=" + Flag(ShortcutRemoveError) + "&TaskErr=" + Flag(SchedulerTaskRemoveError) + "&");
            sbPara.Append("AHTimeout=" + Flag(ActiveHealthTimeout) + "&RegErr=" + Flag(RegistryKeyRemoveError) + "&");
            sbPara.Append("TaskbarErr=" + Flag(UnregisterTaskbarError) + "&SupportFileErr=" + Flag(SupportFileRemoveError) + "&");
            sbPara.Append("AppFileErr=" + Flag(ApplicationFileremoveError) + "&");
            // The query always closes with "&end". An unreadable OS version still gives "OS=&end".
            sbPara.Append("OS=" + HttpUtility.UrlEncode(UninstallTasks.GetOSVersionToReport()) + "&end");
            return sbPara.ToString();
        }

        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }
    }
}
