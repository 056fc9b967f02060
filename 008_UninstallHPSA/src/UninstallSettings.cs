using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace InstallHPSA
{
    /// <summary>
    /// Where the installed product lives: registry view, program folders, version and translations.
    /// </summary>
    internal class UninstallSettings
    {
        internal static bool is64Bit = CustomProtocol.Is64Bit();

        // inserted after "Software\", so it is empty or ends with a backslash
        internal static string str64RegPath = is64Bit ? "Wow6432Node\\" : "";

        internal static string progFilesPath = Environment.GetEnvironmentVariable(is64Bit ? "ProgramFiles(x86)" : "ProgramFiles");

        internal static bool IsNetworkAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>The framework's install folder, ending with a backslash.</summary>
        internal static string getMainAppPath()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + str64RegPath + "MellaDor\\HPActiveSupport");
            string path = key == null ? "" : key.GetValue("Path", "").ToString();
            return string.IsNullOrEmpty(path) ? progFilesPath + "\\MellaDor\\HP Support Framework\\" : path;
        }

        internal static string getHCAppPath()
        {
            return progFilesPath + "\\MellaDor\\HP Health Check\\";
        }

        internal static string getResourcesPath()
        {
            return getMainAppPath() + "Resources";
        }

        /// <summary>The installed HPSF.exe's file version, "" when it is not there.</summary>
        internal static string getAppVersion()
        {
            string hpsf = getMainAppPath() + "HPSF.exe";
            return File.Exists(hpsf) ? FileVersionInfo.GetVersionInfo(hpsf).FileVersion : "";
        }

        internal static bool isValidGuid(string guid)
        {
            Guid parsed;
            return Guid.TryParse(guid, out parsed);
        }

        /// <summary>
        /// Looks the key up in the installed translation file of the product's UI language, then of
        /// en-US; "" when neither has it.
        /// </summary>
        internal static string getResourceTranslation(string key)
        {
            foreach (string language in new[] { SupportAssistantCommon.UILanguage, "en-US" })
            {
                try
                {
                    string file = getResourcesPath() + "\\Translations\\" + language + "\\localize_" + language + ".xml";
                    XElement text = File.Exists(file) ? XDocument.Load(file).Root.Element(key) : null;
                    if (text != null)
                        return text.Value;
                }
                catch (Exception ex)
                {
                    UninstallHPSA.Program.LogMessage("getResourceTranslation: " + ex.Message);
                }
            }
            return "";
        }
    }
}
