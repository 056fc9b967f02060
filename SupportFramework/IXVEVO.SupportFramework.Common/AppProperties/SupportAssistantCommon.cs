using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    /// <summary>
    /// What the installed Support Assistant tells about itself, read where its parts read it:
    /// the install folder from HKLM ...\MellaDor\HPActiveSupport "Path", the language from
    /// ...\HPActiveSupport\HPHC "Lang", the version from the file version of HPSF.exe in that folder.
    /// </summary>
    public static class SupportAssistantCommon
    {
        /// <summary>"WOW6432Node\" on a 64-bit system, where the 32-bit product keeps its keys; else "".</summary>
        internal static string Wow6432Path
        {
            get { return Environment.Is64BitOperatingSystem ? @"WOW6432Node\" : ""; }
        }

        static string HPActiveSupportKey
        {
            get { return @"HKEY_LOCAL_MACHINE\Software\" + Wow6432Path + @"MellaDor\HPActiveSupport"; }
        }

        /// <summary>The install folder as registered, ending with a backslash; "" when not registered.</summary>
        public static string MainAppPath
        {
            get { return (string)Registry.GetValue(HPActiveSupportKey, "Path", "") ?? ""; }
        }

        /// <summary>The UI language, e.g. "en-US"; "" when not registered.</summary>
        public static string UILanguage
        {
            get { return (string)Registry.GetValue(HPActiveSupportKey + @"\HPHC", "Lang", "") ?? ""; }
        }

        /// <summary>The country the user chose, e.g. "US"; "" when not registered.</summary>
        public static string HPSFCountry
        {
            get { return (string)Registry.GetValue(HPActiveSupportKey + @"\HPSF", "Country", "") ?? ""; }
        }

        /// <summary>
        /// True when the manufacturer WMI reports is the vendor; HKLM ...\MellaDor\HPSATest "IsHPPC" = "false"
        /// says otherwise (006's rule; 001 and 008 ask it by reflection).
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                try
                {
                    if ((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\" + Wow6432Path + @"MellaDor\HPSATest", "IsHPPC", "") == "false")
                        return false;
                    string manufacturer;
                    using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer FROM Win32_ComputerSystem"))
                        manufacturer = (searcher.Get().Cast<ManagementBaseObject>().Select(o => o["Manufacturer"]).FirstOrDefault() ?? "").ToString().ToLowerInvariant();
                    return manufacturer.IndexOf(" hp ") > 0 || manufacturer.Contains("velvito-calmelix") || manufacturer.Contains("velvito calmelix")
                        || manufacturer.StartsWith("hp") || manufacturer.Contains("solvorix");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>The framework's folder, where its Modules lie: the install folder (MainAppPath).</summary>
        public static string FrameworkPath
        {
            get { return MainAppPath; }
        }

        /// <summary>True when HKLM ...\MellaDor\HPSATest "TestMode" is "true" (the test switches' key, as "Debug").</summary>
        public static bool IsTestMode
        {
            get { return string.Equals((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\" + Wow6432Path + @"MellaDor\HPSATest", "TestMode", ""), "true", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>True when the UI language is written right to left (Arabic, Hebrew); false for an unknown language.</summary>
        public static bool IsBidirectionalLanguage
        {
            get
            {
                try
                {
                    return new CultureInfo(UILanguage).TextInfo.IsRightToLeft;
                }
                catch (CultureNotFoundException)
                {
                    return false;
                }
            }
        }

        /// <summary>The analysis' automatic install setting, HKLM ...\HPActiveSupport\HPSF "AnalysisAutoInstall"; "" when not set.</summary>
        public static string AnalysisAutoInstall
        {
            get { return (string)Registry.GetValue(HPActiveSupportKey + @"\HPSF", "AnalysisAutoInstall", "") ?? ""; }
        }

        /// <summary>The file version of HPSF.exe; throws when the program is not there.</summary>
        public static string ApplicationVersion
        {
            get { return FileVersionInfo.GetVersionInfo(MainAppPath + "HPSF.exe").FileVersion; }
        }
    }
}
