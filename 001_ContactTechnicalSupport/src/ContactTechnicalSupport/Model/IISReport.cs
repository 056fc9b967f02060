/*
 * Builds a query string that describes a support-contact session and sends it as a statistics
 * report, either through a signed local report executable or as a plain HTTP GET. Other code sets
 * the static properties CFStatus, CFPerf, ChatStatus and errMsg, and SendCTSReport reads them
 * while it assembles the parameters, so they must be assigned before it is called. SendCTSReport
 * builds the parameters first, then sends only if terms were accepted, the CIP.ini flag reads 1,
 * or the CTS type is LMIChatReboot. A failed signature check or any exception falls back to
 * OnlineReport. Building the parameters also calls DeleteNoCO for the device once its noCO value
 * has been included.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Reflection;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;
using IXVEVO.SupportAssistant.Engine.Contact;
using Microsoft.Win32;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// IIS report
    /// </summary>
    public class IISReport
    {
        /// <summary>
        /// Determine whether the user accepts terms and conditions or not.
        /// </summary>
        public static bool AcceptTermsAndConditions { get; set; }

        /// <summary>
        /// Callingcard.exe status.
        ///        0	Normal
        ///        1	Crash
        ///        2	Exception
        ///        3	Hung
        ///        Blank	N/A
        /// </summary>
        public static string CFStatus { get; set; }

        /// <summary>
        /// calling_card_perf. This number may change. This is the location it is normally stored in callingcard.ini under the “type=” value.
        /// 1      Custom_Standard_English
        /// 2      Custom_Standard_Portuguese
        /// 3      Custom_Standard_Spanish
        /// 4      Custom_Verify_English
        /// 5      Custom_Verify_Portuguese
        /// 6      Custom_Verify_Spanish
        /// </summary>
        public static string CFPerf { get; set; }

        /// <summary>
        /// The result of trying to start a Chat session
        /// 0	No attempt to start chat session (default value)
        /// 1	Chat session started
        /// 2	Attempted to start chat, but no chat resource is valid
        /// </summary>
        public static string ChatStatus { get; set; }

        /// <summary>
        /// The Exception Message
        /// </summary>
        public static string errMsg { get; set; }

        /// <summary>
        /// Statistical report for CTS
        /// </summary>
        public static void SendCTSReport()
        {
            // The online fallback target; the parameter string, which starts with ?, is appended
            // directly to it.
            string online_IIS =
            "http://support.example/helpandsupport/HPSFCts.html";

            // Built before the try, so the same string serves both the local send and the online
            // fallback in the catch; an exception while building it is not caught here.
            string paraStr = GetCTSReportParameters();
            try
            {
                // Sending is gated: the user accepted terms, getCIP found CIP.ini holding 1, or
                // this run is the LMIChatReboot type. If none holds, nothing is sent and at most a
                // debug line is written.
                if (AcceptTermsAndConditions || getCIP() || UIFeature.CTSType == CTSTypes.LMIChatReboot)
                {
                    // FrameworkPath is concatenated with no separator, so it is expected to end
                    // with a backslash.
                    string sendRptExe = SupportAssistantCommon.FrameworkPath +
                                               @"Modules\HPSFReport.exe";

                    // if HPSFReport.exe doesn't have a valid signature, try online IIS report
                    if (!Validation.VerifyHPSignature(sendRptExe))
                    {
                        OnlineReport(online_IIS + paraStr);
                        return;
                    }

                    // Local path: it names the ReportEngine type and its SendReport method in the
                    // verified executable, and passes the page name plus the same query string
                    // used online.
                    DynamicInvoke.Invoke(
                            sendRptExe,
                            "HPSFReport.ReportEngine",
                            "SendReport",
                            new object[] { "HPSFCts.html", paraStr },
                            null,
                            false,
                            false);
                }
                else
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(
                            "[IISReport] [SendCTSReport] The report won't be sent because the setting," +
                            " check AcceptTermsAndConditions || getCIP() || UIFeature.CTSType == CTSTypes.LMIChatReboot.");
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in [IISReport] [SendCTSReport]: " + e.ToString() + " Try to send online report.");
                // Any exception from the signature check or the invoke lands here, and the report
                // is retried online with the same parameters.
                OnlineReport(online_IIS + paraStr);
            }
        }

        /// <summary>
        /// CTS calls IIS URL
        /// </summary>
        /// <param name="url">The IIS report online URL</param>
        private static void OnlineReport(string url)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[IISReport] [SendCTSReport] IIS online report: " + url);

            try
            {
                // The request waits at most 10000 ms (10 seconds), and the response content is
                // never read.
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 10000;
                request.GetResponse();
            }
            catch (Exception ex)
            {
                // A failure whose message mentions 404 or Not Found is logged as a successful
                // send, and any other failure logs the full exception. Nothing is rethrown, so
                // callers never see a network error.
                if (ex.Message.Contains("404") || ex.Message.Contains("Not Found"))
                {
                    DebugLog.LogDebugMessage("CTS Send IIS online report successfully: " + url);
                }
                else
                {
                    DebugLog.LogDebugMessage("CTS Send IIS online report returns following value: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Get CTS report parameters
        /// </summary>
        /// <returns>
        /// like "?Type={0}&Cc={1}&Ll={2}&HPSAVer={3}&CTSVer={4}&CFStatus={5}&CFPerf={6}&ChatStatus={7}&errMsg={8}&noCO={9}&end"
        /// </returns>
        private static string GetCTSReportParameters()
        {
            // Each available value is appended as name=value&, and the string closes with end, so
            // it never has a trailing ampersand. For example, type X and country US give
            // ?Type=X&Cc=US&...&end, and a missing value simply drops its pair.
            var sbPara = new StringBuilder();

            sbPara.Append("?");

            #region CTS type
            string type = UIFeature.OptionRealType;
            if (!string.IsNullOrEmpty(type))
            {
                sbPara.Append("Type=" + type + "&");
            }
            #endregion
            #region  Country
            RegistryKey hpsfKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF");
            if (hpsfKey != null)
            {
                string country = (string)hpsfKey.GetValue("Country", "");
                // The country is kept only if it is exactly two ASCII letters: US passes, while
                // USA, U1 or an empty value is dropped.
                if (!String.IsNullOrEmpty(country) && country.Length == 2 && System.Text.RegularExpressions.Regex.IsMatch(country, "^[A-Za-z]+$"))
                {
                    sbPara.Append("Cc=" + country + "&");
                }
            }
            #endregion
            #region  Language
            RegistryKey hphcKey = Registry.LocalMachine.OpenSubKey
                (@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPHC");
            if (hphcKey != null)
            {
                // Language has no format check; any non-empty Lang value is appended as is.
                string language = (string)hphcKey.GetValue("Lang", "");
                if (!String.IsNullOrEmpty(language))
                {
                    sbPara.Append("Ll=" + language + "&");
                }
            }
            #endregion
            #region HPSAVer
            string hpsaVer = SupportAssistantCommon.ApplicationVersion;
            if (!String.IsNullOrEmpty(hpsaVer))
            {
                sbPara.Append("HPSAVer=" + hpsaVer + "&");
            }
            #endregion
            #region CTS version
            // The version of the assembly that runs this code, in dotted form.
            string ctsVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (!String.IsNullOrEmpty(ctsVer))
            {
                sbPara.Append("CTSVer=" + ctsVer + "&");
            }
            #endregion
            #region CFStatus
            // CFStatus, CFPerf, ChatStatus and errMsg come from the static properties, which
            // RescueClientMgr sets after launching the calling-card client; an unset property
            // leaves its pair out.
            if (!String.IsNullOrEmpty(CFStatus))
            {
                sbPara.Append("CFStatus=" + CFStatus + "&");
            }
            #endregion
            #region CFPerf
            if (!String.IsNullOrEmpty(CFPerf))
            {
                sbPara.Append("CFPerf=" + CFPerf + "&");
            }
            #endregion
            #region ChatStatus
            if (!String.IsNullOrEmpty(ChatStatus))
            {
                sbPara.Append("ChatStatus=" + ChatStatus + "&");
            }
            #endregion
            #region errMsg
            if (!String.IsNullOrEmpty(errMsg))
            {
                sbPara.Append("errMsg=" + errMsg + "&");
            }
            #endregion
            #region noCO
            // noCO is looked up only when the ContactOption key exists; without that key, no noCO
            // pair is added even if the device key has a value.
            var contactOptionKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF\ContactOption");
            if (contactOptionKey != null)
            {
                // The first source is a value named after the selected device serial plus _noCO. A
                // missing value reads as 0, which sends the lookup on to the device's own key. The
                // stored value must be an integer for the cast to succeed.
                var noCO = (int)contactOptionKey.GetValue(RegistrationInfo.Instance.SelectDeviceSN + "_noCO", 0);
                if (noCO == 0)
                {
                    var deviceKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices\" + RegistrationInfo.Instance.SelectDeviceSN);
                    if (deviceKey != null)
                    {
                        noCO = (int)deviceKey.GetValue("noCO", 0);
                    }
                }
                // Only a positive count is reported, and reporting it calls DeleteNoCO for the
                // device. Building the parameters twice would therefore report the count the first
                // time and omit it the second.
                if (noCO > 0)
                {
                    sbPara.Append("noCO=" + noCO.ToString() + "&");
                    ServiceInterface.Instance.DeleteNoCO(RegistrationInfo.Instance.SelectDeviceSN);
                }
            }
            #endregion
            sbPara.Append("end");

            return sbPara.ToString();
        }

        /// <summary>
        /// Check whether customer opt out CEEMENT or not.
        /// </summary>
        /// <returns>true if customer opt out, false otherwise</returns>
        private static bool getCIP()
        {
            try
            {
                // CIP.ini is read from under the common application data folder.
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Ceement\CIP.ini";

                if (File.Exists(fileName))
                {
                    // The whole file is parsed as an integer and compared to 1. Surrounding
                    // whitespace such as a trailing newline is tolerated. Empty or non-numeric
                    // text throws, and the catch returns false, as does a missing file.
                    return Convert.ToInt32(File.ReadAllText(fileName, Encoding.UTF8)) == 1;
                }
                return false;
            }
            catch { return false; }
        }
    }
}
