using System;
using System.IO;
using System.Linq;
using System.Xml;
using AppProperties = IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;
using IXVEVO.SupportFramework.Common.Devices;
using System.Diagnostics;
using System.Web;
using System.Text.RegularExpressions;
using System.Management;

namespace AldeRo
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                // Stays empty when no /device: argument is given, so the record then stores an
                // empty Device value.
                string device = "";
                if (new Version(AppProperties.SupportAssistantCommon.ApplicationVersion) >= new Version("8.7.0.0"))
                {
                    //For search cache on "Support and Troubleshooting"
                    if (args.ToList().Contains("/CacheOnly"))
                    {
                        // /CacheOnly is expected first: two arguments mean /CacheOnly plus
                        // keyword, three mean /CacheOnly, /device:<serial>, keyword; only the
                        // record is written and no browser opens.
                        if (args.Length == 2)
                        {
                            WindowsSearch.updateSearchRecord(args[1], "");
                        }
                        else //length = 3
                        {
                            // The serial is whatever follows the prefix, e.g. /device:ABC123 gives
                            // ABC123; without the prefix that argument is ignored and Device stays
                            // empty.
                            if (args[1].Contains("/device:"))
                            {
                                device = args[1].Replace("/device:", "");
                            }
                            WindowsSearch.updateSearchRecord(args[2], device);
                        }
                        return 0;
                    }

                    // SearchOnWebSite handles its own exceptions, so a failed launch still ends
                    // with exit code 0.
                    SearchOnWebSite(args);
                }
                else if (IsWin10Plus())
                {
                    // The browser is opened first and the search recorded afterwards; with one
                    // argument it is the keyword, with two the first is the /device: argument.
                    SearchOnWebSite(args);
                    if (args.Length == 1)
                    {
                        WindowsSearch.updateSearchRecord(args[0], "");
                    }
                    else //length = 2
                    {
                        if (args[0].Contains("/device:"))
                        {
                            device = args[0].Replace("/device:", "");
                        }
                        WindowsSearch.updateSearchRecord(args[1], device);
                    }
                }
                else
                {
                    // On older Windows a single keyword is shown in the help pane and recorded,
                    // while a device-qualified search is only recorded; any other argument count
                    // does nothing.
                    if (args.Length == 1)
                    {
                        WindowsSearch.Start(args[0], "");
                    }
                    else if (args.Length == 2)
                    {
                        if (args[0].Contains("/device:"))
                        {
                            device = args[0].Replace("/device:", "");
                        }
                        WindowsSearch.updateSearchRecord(args[1], device);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes, including one from the search record file, gives
                // exit code -1.
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Failures anywhere here, such as a malformed config file or a failed launch, are logged
        /// only when debug logging is on and otherwise swallowed.
        /// </summary>
        private static void SearchOnWebSite(string[] args)
        {
            try
            {
                string strWebURL = "";
                string strLocale = "us-en";
                // Turns a UI language such as en-US into us-en by lowercasing, splitting on the
                // hyphen and swapping the parts; anything without exactly one hyphen keeps us-en.
                string[] arrLocales = AppProperties.SupportAssistantCommon.UILanguage.ToLower().Split('-');
                if (arrLocales.Length == 2)
                {
                    strLocale = arrLocales[1] + "-" + arrLocales[0];
                }
                // MainAppPath is joined by plain concatenation, so it must end with a backslash.
                string strFile = AppProperties.SupportAssistantCommon.MainAppPath + @"Resources\Search_Config.xml";
                if (System.IO.File.Exists(strFile))
                {
                    //Get the configured URL from XML first
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(strFile);
                    XmlNode configNode = xmlDoc.SelectSingleNode("SearchConfig").SelectSingleNode("WebSearch");
                    if (configNode != null)
                    {
                        // A missing WebSearch or WebUrl node, or an empty WebUrl, leaves the URL
                        // empty so the built-in template below is used.
                        strWebURL = configNode.SelectSingleNode("WebUrl") == null ? "" : configNode.SelectSingleNode("WebUrl").InnerText;
                    }
                }
                //Try using default value if the configured URL is invalid
                if (string.IsNullOrEmpty(strWebURL))
                {
                    // The placeholders %cc%-%lc%, %Search% and %NameOrSeriesOID% are replaced
                    // further down.
                    strWebURL = "http://support.example/%cc%-%lc%/search?q=%Search%&filter=-1&client=HPSA&product=%NameOrSeriesOID%";
                }
                string strSearch = "";
                string strProduct = "";
                // One argument searches for the current PC's product; two arguments mean a
                // /device: argument followed by the keyword.
                if (args.Length == 1)
                {
                    strSearch = args[0];
                    strProduct = GetPCProductInfo();
                }
                else//args.Length = 2
                {
                    strSearch = args[1];
                    if (args[0].Contains("/device:"))
                    {
                        string SerialNumber = args[0].Replace("/device:", "");
                        // The serial is looked up among locally registered devices first, and
                        // remote devices are searched only when none matches; the first match
                        // wins.
                        PrinterInfo printerInfo = ServiceInterface.Instance.GetDevicesInfoFromRegistry().Where(o => o.SerialNumber == SerialNumber).FirstOrDefault();
                        if (printerInfo != null)
                        {
                            // The name OID is preferred and the series OID used only when the name
                            // OID is empty or not all digits; an unmatched device leaves the
                            // product empty.
                            if (!string.IsNullOrEmpty(printerInfo.ProductNameOid) && IsNumeric(printerInfo.ProductNameOid))
                                strProduct = printerInfo.ProductNameOid;
                            else if (!string.IsNullOrEmpty(printerInfo.ProductSeriesOid) && IsNumeric(printerInfo.ProductSeriesOid))
                                strProduct = printerInfo.ProductSeriesOid;
                        }
                        else
                        {
                            printerInfo = ServiceInterface.Instance.GetRemoteDevicesInfoFromRegistry().Where(o => o.SerialNumber == SerialNumber).FirstOrDefault();
                            if (printerInfo != null)
                            {
                                if (!string.IsNullOrEmpty(printerInfo.ProductNameOid) && IsNumeric(printerInfo.ProductNameOid))
                                    strProduct = printerInfo.ProductNameOid;
                                else if (!string.IsNullOrEmpty(printerInfo.ProductSeriesOid) && IsNumeric(printerInfo.ProductSeriesOid))
                                    strProduct = printerInfo.ProductSeriesOid;
                            }
                        }
                    }
                }
                //3.Replace URL
                strWebURL = strWebURL.Replace("%cc%-%lc%", strLocale);
                // The keyword is URL-encoded, so paper jam becomes paper+jam.
                strWebURL = strWebURL.Replace("%Search%", HttpUtility.UrlEncode(strSearch));
                if (!string.IsNullOrEmpty(strProduct))
                {
                    strWebURL = strWebURL.Replace("%NameOrSeriesOID%", strProduct);
                }
                else
                {
                    // Without a product the whole product query parameter is removed instead of
                    // leaving an unreplaced placeholder.
                    strWebURL = strWebURL.Replace("&product=%NameOrSeriesOID%", "");
                }
                //4.Launch process
                System.Diagnostics.Process.Start(strWebURL);

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SearchOnWebSite:" + ex.Message);
                }
            }
        }
        private static bool IsNumeric(string strToCheck)
        {
            // The * also matches an empty string, which is why each caller checks IsNullOrEmpty
            // first.
            Regex numericPattern = new Regex("^[0-9]*$");
            return numericPattern.IsMatch(strToCheck);
        }

        private static string GetPCProductInfo()
        {
            // Returns the name OID when it is all digits, otherwise the series OID when that is,
            // otherwise an empty string.
            string strProductInfo = ServiceInterface.Instance.GetCurrentPCInfoFromRegistry().ProductNameOid;
            if (string.IsNullOrEmpty(strProductInfo) || !IsNumeric(strProductInfo))
            {
                strProductInfo = ServiceInterface.Instance.GetCurrentPCInfoFromRegistry().ProductSeriesOid;
            }
            if (!string.IsNullOrEmpty(strProductInfo) && IsNumeric(strProductInfo))
            {
                return strProductInfo;
            }
            return "";
        }

        private static bool IsWin10Plus()
        {
            try
            {
                string osVersion = "";
                // Reads the Version property of the first Win32_OperatingSystem instance through
                // WMI.
                ManagementObjectSearcher query = new ManagementObjectSearcher("root\\cimv2", "Select * from win32_operatingsystem");
                foreach (ManagementObject mo in query.Get())
                {
                    osVersion = mo["Version"].ToString();
                    break;
                }
                if (!string.IsNullOrEmpty(osVersion))
                {
                    // Only the major part counts: 10.0.19045 gives 10 and true, 6.3.9600 gives 6
                    // and false.
                    int osMajorVersion = Convert.ToInt32(osVersion.Split('.')[0]);
                    if (osMajorVersion >= 10)
                    {
                        return true;
                    }
                }
                return false; //Windows 8.1 or below  
            }
            catch
            {
                // Any WMI or parsing failure is treated as an older Windows.
                return false;
            }
        }

    }
}
