/*
 * Collects usage metrics for one session and hands them to a reporting library loaded by
 * reflection at run time. The constructor finds the library file, creates its Reporting and
 * ApplicationData objects, and sets isMetricsAvailable only when both exist; every other public
 * method returns at once while it is false. AddTracking, AddDiagnosticInfo and AddErrorInfo append
 * typed, indexed properties to the shared ApplicationData object through addProperty and set
 * HasData. SendData should come last: it checks the opt-in value again, adds session fields, and
 * sends the report only when data was added.
 */
using System;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Reflection;
using System.Threading;
using System.IO;

namespace SydaRo.Models
{
    public class UsageMetrics
    {
        /// <summary>
        /// Captured when the object is built. SendData measures the session duration from here.
        /// </summary>
        private DateTime sessionStartTime = DateTime.Now;

        /// <summary>
        /// Accumulates every property added in this session and is the object passed to the send
        /// call.
        /// </summary>
        private object ApplicationDataObj;
        /// <summary>
        /// Type that addProperty instantiates once per property.
        /// </summary>
        private Type propertyType;

        private object SessionReporting;

        /// <summary>
        /// Stays false if any loading step fails. It gates every Add method and SendData.
        /// </summary>
        private bool isMetricsAvailable;

        /// <summary>
        /// Each counter starts at -1, so the first Interlocked.Increment gives index 0 for that
        /// property type.
        /// </summary>
        private int bPropertyCount = -1;
        private int dPropertyCount = -1;
        private int ePropertyCount = -1;

        /// <summary>
        /// Set once in the constructor. SendData queries getCIP again rather than reading this
        /// field.
        /// </summary>
        public bool CIPSet = false;
        /// <summary>
        /// Set after any successful Add call. SendData sends nothing while it is false.
        /// </summary>
        public bool HasData = false;
        public bool CountryBasedReportingAvailable;

        public UsageMetrics()
        {
            try
            {
                // An empty string means no library file was found, and the object stays in the
                // unavailable state.
                string reportingAssembly = getHPSAAssembly();
                if (reportingAssembly == String.Empty)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("HP.SupportFramework assembly is not found in GAC", DebugLog.IndentType.None);
                    return;
                }
                // LoadFrom throws on a bad file rather than returning null, and that case ends in
                // the catch below.
                Assembly assembly = Assembly.LoadFrom(reportingAssembly);
                if (assembly == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("reportingAssembly is not loaded", DebugLog.IndentType.None);
                    return;
                }
                // Passing false makes GetType return null instead of throwing, which the checks
                // below rely on.
                Type reportingType = assembly.GetType("IXVEVO.SupportFramework.HPSFReporting.Reporting", false);
                if (reportingType == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("ReportingType is not present", DebugLog.IndentType.None);
                    return;
                }
                Type applicationDataType = assembly.GetType("IXVEVO.SupportFramework.HPSFReporting.ApplicationData", false);
                if (applicationDataType == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("ApplicationDataType is not present", DebugLog.IndentType.None);
                    return;
                }
                propertyType = assembly.GetType("IXVEVO.SupportFramework.HPSFReporting._Property", false);
                if (propertyType == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("propertyType present", DebugLog.IndentType.None);
                    return;
                }
                if (reportingType != null && propertyType != null && applicationDataType != null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Instantiating sessionReporting", DebugLog.IndentType.None);
                    // Both objects are created with their parameterless constructors. A
                    // constructor that throws leaves isMetricsAvailable false.
                    SessionReporting = Activator.CreateInstance(reportingType);
                    ApplicationDataObj = Activator.CreateInstance(applicationDataType);
                }
                if (SessionReporting != null && ApplicationDataObj != null)
                {
                    isMetricsAvailable = true;
                    Type reportingTypeInstance = SessionReporting.GetType();
                    // Chooses the send path used later. With sendReportForCountry, the country is
                    // passed directly instead of going through the registry.
                    if (reportingType.GetMethod("sendReportForCountry") != null)
                        CountryBasedReportingAvailable = true;
                    MethodInfo getCIP = reportingTypeInstance.GetMethod("getCIP");
                    if (getCIP == null)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("SendData: getCIP method not available", DebugLog.IndentType.None);
                    }
                    else
                    {
                        // Only a result that converts to 1 sets CIPSet. A missing getCIP leaves it
                        // false but still leaves metrics available.
                        if (Convert.ToInt32(getCIP.Invoke(SessionReporting, new object[0])) == 1)
                        {
                            CIPSet = true;
                        }
                    }
                }

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("UsageMetrics: isMetricsAvailable=" + isMetricsAvailable.ToString(), DebugLog.IndentType.None);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception instantiating UsageMetrics: " + ex.Message, DebugLog.IndentType.None);
            }
        }

        public void AddTracking(int trackingIndex)
        {
            if (!isMetricsAvailable)
                return;
            try
            {
                // Adds a "b" property whose value is the tracking index as text. For example, a
                // first call with 7 adds type "b", index 0, value "7", and a second call uses
                // index 1.
                addProperty("b", System.Math.Max(Interlocked.Increment(ref bPropertyCount), bPropertyCount - 1), trackingIndex.ToString());
                HasData = true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in AddTracking: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        public void AddDiagnosticInfo(int index, int value)
        {
            if (!isMetricsAvailable)
                return;
            try
            {
                // Index and value are joined without a separator. For example, index 3 with value
                // 12 gives "312" under type "d".
                addProperty("d", System.Math.Max(Interlocked.Increment(ref dPropertyCount), dPropertyCount - 1), index.ToString() + value.ToString());
                HasData = true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in AddDiagnosticInfo: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        public void AddErrorInfo(int index, string errorCode)
        {
            if (!isMetricsAvailable)
                return;
            try
            {
                string trimmedByteStr = errorCode;
                // A null errorCode throws here and is caught. For codes longer than 11 characters,
                // the full code is also added as a "p" property, always at index 0, and only the
                // first 11 characters go into the "e" value.
                if (errorCode.Length > 11)
                {
                    trimmedByteStr = errorCode.Substring(0, 11);
                    addProperty("p", 0, errorCode);
                }
                // For example, index 2 with "ABCDEFGHIJKLM" adds "p" 0 "ABCDEFGHIJKLM" and then
                // "e" with value "2ABCDEFGHIJK" at the next "e" index.
                addProperty("e", Math.Max(System.Threading.Interlocked.Increment(ref ePropertyCount), ePropertyCount - 1), index.ToString() + trimmedByteStr);
                HasData = true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in AddErrorInfo: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        public void SendData(string productName)
        {
            if (!isMetricsAvailable)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("SendData: No data has been posted, exiting without sending any report", DebugLog.IndentType.None);
                return;
            }
            // Without a successful Add call, nothing is composed or sent, even when the opt-in is
            // set.
            if (HasData)
            {
                // Check CIP setting
                try
                {
                    Type reportingType = SessionReporting.GetType();
                    // The opt-in value is read again at send time, so a change made during the
                    // session is honoured.
                    MethodInfo getCIP = reportingType.GetMethod("getCIP");
                    if (getCIP == null)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("SendData: getCIP method not available, aborting", DebugLog.IndentType.None);
                    }
                    else if (Convert.ToInt32(getCIP.Invoke(SessionReporting, new object[0])) != 1)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("SendData: CIP is not set. Please set it in HPSA by opting in to customer improvement program", DebugLog.IndentType.None);
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("SendData: CIP is set to 1, proceeding with composing metrics data", DebugLog.IndentType.None);
                        // Fixed "a" properties 0 to 5 are added only on this path, just before
                        // sending. Calling SendData twice adds them twice to the same
                        // ApplicationData object.
                        addProperty("a", 0, productName);
                        // Version of the assembly containing this class.
                        addProperty("a", 1, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        addProperty("a", 2, "1"); //invocation mode - automated
                        addProperty("a", 3, "0"); //ProcessMonitorId
                        TimeSpan sessionDuration = DateTime.Now - sessionStartTime;
                        string sessionDurationStr = string.Format("{0:00}.{1:00}.{2:00}.{3:00}", sessionDuration.Days, sessionDuration.Hours, sessionDuration.Minutes, sessionDuration.Seconds);
                        addProperty("a", 4, sessionDurationStr);
                        addProperty("a", 5, "0"); // HPSA flag

                        // send report
                        if (CountryBasedReportingAvailable)
                        {
                            // Passes SystemInfo.CountryCode as an argument, leaving the registry
                            // untouched.
                            reportingType.InvokeMember("sendReportForCountry", BindingFlags.InvokeMethod, null, SessionReporting, new object[] { ApplicationDataObj, 0, SystemInfo.CountryCode });
                        }
                        else
                        {
                            // Fallback for libraries without the country method. The country is
                            // written to the Country value of the registry key from Common for the
                            // duration of sendReport.
                            String oldCountry = String.Empty;
                            if (SydaRo.Utils.Common.HPSFRegKey != null)
                            {
                                oldCountry = (string) SydaRo.Utils.Common.HPSFRegKey.GetValue("Country", String.Empty);
                                SydaRo.Utils.Common.HPSFRegKey.SetValue("Country", SystemInfo.CountryCode);
                            }
                            // The inner try lets the restore below run even when sendReport
                            // throws.
                            try
                            {
                                reportingType.InvokeMember("sendReport", BindingFlags.InvokeMethod, null, SessionReporting, new object[] { ApplicationDataObj, 0 });
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("Exception in sendReport call: " + ex.Message, DebugLog.IndentType.None);
                            }
                            // restore old country
                            if (SydaRo.Utils.Common.HPSFRegKey != null && oldCountry != String.Empty)
                            {
                                // Restores only a non-empty previous value. When there was none,
                                // the session's country code stays in the registry.
                                SydaRo.Utils.Common.HPSFRegKey.SetValue("Country", oldCountry);
                            }
                        }
                        // check if send succeeded
                        String error = (String)reportingType.InvokeMember("getSendError", BindingFlags.InvokeMethod, null, SessionReporting, new object[] { });
                        // An empty string counts as success, and any other value is logged as the
                        // send error.
                        if (error == String.Empty)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("SendData success", DebugLog.IndentType.None);
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("SendData error: " + error, DebugLog.IndentType.None);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("SendData exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Metrics:SendData - No tracking, diag or error metrics are reported, not sending metrics for this session", DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Requires propertyType and ApplicationDataObj to be set, which holds only when
        /// isMetricsAvailable is true. A missing Index, Type or Value property throws, and the
        /// calling Add method catches it.
        /// </summary>
        private void addProperty(string type, int index, string value)
        {
            object diagProperty = Activator.CreateInstance(propertyType);
            PropertyInfo indexProperty = propertyType.GetProperty("Index");
            indexProperty.SetValue(diagProperty, index, BindingFlags.SetProperty, null, null, null);
            propertyType.GetProperty("Type").SetValue(diagProperty, type, BindingFlags.SetProperty, null, null, null);
            propertyType.GetProperty("Value").SetValue(diagProperty, value, BindingFlags.SetProperty, null, null, null);
            ApplicationDataObj.GetType().InvokeMember("addProperty", BindingFlags.InvokeMethod, null, ApplicationDataObj,
                new object[] { diagProperty });
        }

        // Locates the HP.SupportFramework assembly, either beside the application or in the GAC
        private String getHPSAAssembly()
        {
            // Returns the full path of the library file, or an empty string when it is absent or
            // an error occurs.
            try
            {
                // look for alternate folder structure (e.g. for consumer 9.0)
                if (SydaRo.Utils.Common.IsHPSA9OrHigher)
                {
                    // Looks in the parent of the entry assembly's folder and returns "" if the
                    // file is not there. The global assembly cache is not searched on this path.
                    string searchFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\..\\";
                    String path = Path.Combine(searchFolder, "IXVEVO.SupportFramework.dll");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                    return String.Empty;
                }

                string systemRoot = Environment.ExpandEnvironmentVariables("%windir%");
                // Walks the .NET Framework GAC layout, GAC_MSIL, then an assembly-name folder,
                // then a version folder, then the dll files.
                string assemblyDir = systemRoot + "\\assembly\\GAC_MSIL";
                // A missing GAC_MSIL folder throws DirectoryNotFoundException, which the catch
                // turns into an empty string.
                string[] searchDirs = Directory.GetDirectories(assemblyDir);
                foreach (string dir in searchDirs)
                {
                    string[] subdirs = Directory.GetDirectories(dir);
                    foreach (string file in subdirs)
                    {
                        string[] dlls = Directory.GetFiles(file, "*.dll");
                        foreach (string path in dlls)
                        {
                            // Matches on the whole path, so the assembly-name folder alone is
                            // enough. The first hit in the order the file system lists wins, even
                            // when several versions are installed.
                            if (path.Contains("IXVEVO.SupportFramework"))
                                return path;
                        }
                    }
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("getHPSAAssembly exception: " + ex.Message, DebugLog.IndentType.None);
            }
            return String.Empty;
        }
    }
}
