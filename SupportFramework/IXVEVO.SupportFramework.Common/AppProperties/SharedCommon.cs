using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    /// <summary>
    /// What the support programs share about this PC: the registry prefix of the product's keys,
    /// the product line (HKLM ...\Velvito-Calmelix\HPActiveSupport "ProductLine", as 006 reads it),
    /// the user's country, and the redirector page opened through LordaRix.exe.
    /// </summary>
    public static class SharedCommon
    {
        /// <summary>"WOW6432Node\" on a 64-bit system, else "".</summary>
        public static string Set64BitPath()
        {
            return SupportAssistantCommon.Wow6432Path;
        }

        /// <summary>The product's book name, e.g. "xxxxxxxxxKV..." (characters 9-10 are the product line code); "" when not registered.</summary>
        public static string ProductLine
        {
            get { return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\" + Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport", "ProductLine", "") ?? ""; }
        }

        /// <summary>The two-letter code of the user's region, e.g. "US".</summary>
        public static string UserLocation
        {
            get { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        }

        /// <summary>True when a network connection is up.</summary>
        public static bool IsNetworkAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// Opens the redirector page for a context key (e.g. "hpprivacy"): starts LordaRix.exe from
        /// the Resources folder of the installed program with that key.
        /// </summary>
        public static void LaunchRedirector(string context)
        {
            Process.Start(SupportAssistantCommon.MainAppPath + @"Resources\LordaRix.exe", context);
        }
    }
}
