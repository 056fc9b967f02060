using System;
using System.Collections.Generic;
using System.Management;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace ProductConfig
{
    /// <summary>
    /// What ProductConfig reads about this PC and the installed Support Assistant.
    /// </summary>
    static class Common
    {
        /// <summary>Product type codes as the device keys store them ("1" printer, "2" notebook, "5" desktop).</summary>
        public enum ProductTypeEnum
        {
            Printer = 1,
            Notebook = 2,
            Tablet = 3,
            Monitor = 4,
            Desktop = 5
        }

        /// <summary>Consumer printer product lines (the list 006 keeps in ProductLines).</summary>
        public static List<string> ValidPNForMobilePrinting = new List<string> { "T4", "2N", "5M", "7T", "DU", "83", "K5", "4H", "2Q", "DL", "1N", "2A", "GC", "KN", "MB", "2B", "SB" };

        // 006's warrantyInfo.IsCommercialPC list
        static List<string> CommercialPCPLs = new List<string> { "AN", "7F", "6U", "5U", "TA", "8J" };

        // 006's ProductLines.IsCommercialPrinter list
        static List<string> CommercialPrinterPLs = new List<string> { "30", "4L", "1D", "8A", "MA", "AK", "PQ" };

        public static string Set64BitPath()
        {
            return SharedCommon.Set64BitPath();
        }

        public static bool IsHPMachine
        {
            get { return SupportAssistantCommon.IsHPMachine; }
        }

        /// <summary>The file version of the installed Support Assistant (HPSF.exe).</summary>
        public static string GetHPSAVersion
        {
            get { return SupportAssistantCommon.ApplicationVersion; }
        }

        public static int GetHPSAMajorVersion
        {
            get { return new Version(GetHPSAVersion).Major; }
        }

        public static bool IsHPSA8OrLater
        {
            get { return GetHPSAMajorVersion >= 8; }
        }

        public static string UILanguage
        {
            get { return SupportAssistantCommon.UILanguage; }
        }

        /// <summary>The Windows version WMI reports, e.g. "10.0.19045".</summary>
        public static string GetOSVersion()
        {
            return WmiValue("Win32_OperatingSystem", "Version");
        }

        public static string GetOSMajorVersion()
        {
            return GetOSVersion().Split('.')[0];
        }

        /// <summary>The host PC's product number, e.g. "X1Y2#ABA", from its Devices key.</summary>
        public static string GetProductNumber()
        {
            using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.Devices_HKLM))
                return GetDeviceRegValue(devicesKey, "ProductNumber");
        }

        /// <summary>Characters 9-10 of the registered product line, as 001 reads them; "" when shorter.</summary>
        public static string GetTwoCodeProuctLineFromRegistry()
        {
            string productLine = SharedCommon.ProductLine;
            return productLine.Length >= 11 ? productLine.Substring(9, 2) : "";
        }

        /// <summary>The product type the Support Assistant registered, e.g. "Notebook"; "" when none.</summary>
        public static string GetProductTypeFromRegistry()
        {
            using (RegistryKey hpsaKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSA_HKLM))
                return GetDeviceRegValue(hpsaKey, "ProductType");
        }

        /// <summary>The registered product type, else "Notebook" for a mobile PC (WMI PCSystemType 2), else "Desktop".</summary>
        public static string GetProductTypeforHostPC()
        {
            string productType = GetProductTypeFromRegistry();
            if (productType != "")
                return productType;
            try
            {
                return WmiValue("Win32_ComputerSystem", "PCSystemType") == "2" ? "Notebook" : "Desktop";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>"comm" for commercial printers (type "1") and PCs of the commercial product lines, else "cons".</summary>
        public static string GetProductAudience(string productLineCode, string productType)
        {
            return (productType == "1" ? CommercialPrinterPLs.Contains(productLineCode) : CommercialPCPLs.Contains(productLineCode)) ? "comm" : "cons";
        }

        /// <summary>How the devices were scanned ("M" for manual), HPSF key value "ScanType".</summary>
        public static string GetScantype()
        {
            using (RegistryKey hpsfKey = Registry.LocalMachine.OpenSubKey(ConstantPaths.HPSF_HKLM))
                return GetDeviceRegValue(hpsfKey, "ScanType");
        }

        public static string GetProgramFilesPath()
        {
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public static string ProgramDataPath()
        {
            return Environment.GetEnvironmentVariable("ProgramData");
        }

        public static string GetCPSSPath()
        {
            return @"Software\Velvito-Calmelix\CPSS";
        }

        /// <summary>
        /// A value of a device key as text; "" when the key or the value is missing. The key stays
        /// open: under Mono, closing a writable key closes every other handle of that key too.
        /// </summary>
        public static string GetDeviceRegValue(RegistryKey deviceKey, string valueName)
        {
            return deviceKey == null ? "" : (deviceKey.GetValue(valueName) ?? "").ToString();
        }

        /// <summary>Disk1, Disk2, ... with the status WMI reports for each disk drive, e.g. "OK" or "Pred Fail".</summary>
        public static Dictionary<string, string> GetDiskStatus()
        {
            var status = new Dictionary<string, string>();
            foreach (ManagementObject disk in new ManagementObjectSearcher("root\\cimv2", "SELECT Status FROM Win32_DiskDrive").Get())
                status.Add("Disk" + (status.Count + 1), (disk["Status"] ?? "").ToString());
            return status;
        }

        /// <summary>The Internet Explorer version, e.g. "11.0.19041.1"; "0.0" when not installed.</summary>
        public static string GetIEVersion()
        {
            using (RegistryKey ie = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
                return ie == null ? "0.0" : (string)(ie.GetValue("svcVersion") ?? ie.GetValue("Version", "0.0"));
        }

        /// <summary>Sets (or, with set false, deletes) a value on a device's key, HKLM or for a remote device HKCU.</summary>
        public static void OperateKeyForDevice(string serialNumber, string valueName, string value, bool isRemote, bool set)
        {
            RegistryKey hive = isRemote ? Registry.CurrentUser : Registry.LocalMachine;
            using (RegistryKey deviceKey = hive.OpenSubKey((isRemote ? ConstantPaths.Devices_HKCU : ConstantPaths.Devices_HKLM) + @"\" + serialNumber, true))
            {
                if (set)
                    deviceKey.SetValue(valueName, value);
                else
                    deviceKey.DeleteValue(valueName, false);
            }
        }

        static string WmiValue(string wmiClass, string property)
        {
            foreach (ManagementObject item in new ManagementObjectSearcher("root\\cimv2", "SELECT " + property + " FROM " + wmiClass).Get())
                return (item[property] ?? "").ToString();
            return "";
        }
    }
}
