using System;
using System.Linq;
using System.Management;

namespace IXVEVO.SupportFramework.Common.SystemInformation
{
    /// <summary>The Windows release of this PC, from WMI's Win32_OperatingSystem Version.</summary>
    public static class OSInformation
    {
        /// <summary>"Windows 7", "Windows 8", "Windows 8.1" or "Windows 10" (also for later releases); "" when WMI gives no version.</summary>
        public static string OSVersion
        {
            get
            {
                string version;
                using (var searcher = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem"))
                    version = (searcher.Get().Cast<ManagementBaseObject>().Select(o => o["Version"]).FirstOrDefault() ?? "").ToString();
                Version parsed;
                if (!Version.TryParse(version, out parsed))
                    return "";
                // Also covers later releases that still report major version 10.
                if (parsed.Major >= 10)
                    return "Windows 10";
                if (parsed.Major == 6 && parsed.Minor == 3)
                    return "Windows 8.1";
                if (parsed.Major == 6 && parsed.Minor == 2)
                    return "Windows 8";
                if (parsed.Major == 6 && parsed.Minor == 1)
                    return "Windows 7";
                // Any other version is named by its number, e.g. 6.0 gives "Windows 6.0".
                return "Windows " + parsed.Major + "." + parsed.Minor;
            }
        }
    }
}
