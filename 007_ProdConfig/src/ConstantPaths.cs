using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace ProductConfig
{
    /// <summary>
    /// The registry keys (under HKLM or HKCU, without the hive) and folders ProductConfig works in,
    /// where the other programs keep the same data.
    /// </summary>
    static class ConstantPaths
    {
        public static readonly string HP_HKLM = @"Software\" + SharedCommon.Set64BitPath() + "MellaDor";
        public static readonly string HPSA_HKLM = HP_HKLM + @"\HPActiveSupport";
        public static readonly string HPSF_HKLM = HPSA_HKLM + @"\HPSF";
        public static readonly string Devices_HKLM = HPSA_HKLM + @"\Devices";
        public static readonly string Targeting_HKLM = HPSA_HKLM + @"\Targeting";
        public static readonly string Devices_HKCU = @"Software\MellaDor\HPSF\Devices";

        public static readonly string Fwork_PrgramData = Common.ProgramDataPath() + @"\MellaDor\HP Support Framework";
        /// <summary>One folder per device serial number, e.g. Device_ProgramData + serial + @"\ConsumableConfigDyn.xml".</summary>
        public static readonly string Device_ProgramData = Fwork_PrgramData + @"\Devices\";

        /// <summary>The Resources folder of the installed Support Assistant.</summary>
        public static string Resources_MainApp
        {
            get { return SupportAssistantCommon.MainAppPath + "Resources"; }
        }

        /// <summary>The Modules folder of the installed framework (HKLM ...\MellaDor\HPSSF "Path").</summary>
        public static string Modules_Framework
        {
            get { return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + HP_HKLM + @"\HPSSF", "Path", "") + "Modules"; }
        }
    }
}
