using System;
using System.Linq;
using System.Text;
using System.IO.Pipes;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportAssistant.Engine.Contact;
using System.Windows.Threading;
using ContactTechnicalSupport.ViewModel;
using System.Windows;
using System.Timers;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Manage the interaction bewteen CTS and CallingCard.exe
    /// </summary>
    public class RescueClientMgr
    {
        /// <summary>
        /// Name shared by the listening instance and the callback instance; both ends must use the
        /// same string.
        /// </summary>
        private static string _pipeName = "CTSPipe_For_PostSession_Callback";
        private static System.Timers.Timer _rescueMonitorTimer;

        /// <summary>
        /// Save LMI session informatoin and pass it to CallingCard.exe
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="channelName"></param>
        /// <param name="cfCase"></param> 
        /// <returns></returns>
        public static bool LaunchRescueClient(string companyID, string channelName, CareforceCase cfCase)
        {
            try
            {
                string rescueExe = GetCallingCardExecutablePath();
                if (string.IsNullOrEmpty(rescueExe))
                    return false;

                if (!File.Exists(rescueExe))
                    return false;

                // Launch rescue client
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = rescueExe,
                        Arguments="-customconfig \"" + SaveRescueSessionFile(companyID, channelName, cfCase) +
                                "\" -hidefooter -skip_update -grantpermissions -accept_eula -exit_on_session_end -exit_on_error -storecustomconfig -hidemenu",
                    }
                };

                // Start returns false when an existing process was reused; the session file is
                // then deleted.
                RescueLaunchedByCTS = p.Start();
                RescueStartTime = DateTime.Now;

                // The calling card's type= in callingcard.ini beside the client, and its status (0 Normal)
                string callingCardIni = SupportAssistantCommon.MainAppPath + @"Resources\Contact\callingcard.ini";
                if (File.Exists(callingCardIni))
                    IISReport.CFPerf = File.ReadAllLines(callingCardIni).Select(line => line.Trim()).Where(line => line.StartsWith("type=")).Select(line => line.Substring(5)).FirstOrDefault();
                IISReport.CFStatus = RescueLaunchedByCTS ? "0" : "";

                if (!RescueLaunchedByCTS)
                    DeleteRescueSessionFile();
                // ChatStatus is 1 when the client started and 0 otherwise; value 2 is never set
                // here.
                IISReport.ChatStatus = RescueLaunchedByCTS ? "1" : "0";

                return RescueLaunchedByCTS;
            }
            catch (Exception)
            {
                DeleteRescueSessionFile();
                return false;
            }
        }

        /// <summary>
        /// Check CallingCard.exe is running or not.
        /// </summary>
        /// <param name="waitingSeconds">How many seconds needs to wait for CallingCard.exe.</param>
        /// <returns>true if CallingCard.exe is running, flase otherwise.</returns>
        public static bool RescueClientIsRunning(int waitingSeconds)
        {
            int retrySeconds = 0;
            do
            {
                // Matches any process named CallingCard, not only the one started here.
                if (Process.GetProcessesByName("CallingCard").Length > 0)
                {
                    return true;
                }
                // With waitingSeconds 0 or 1 the loop still sleeps once before returning false, so
                // a failed check costs one second.
                Thread.Sleep(1000);
                retrySeconds++;
            }
            while (retrySeconds < waitingSeconds);

            return false;
        }

        /// <summary>
        /// Start a timer to monitor CallingCard.exe.
        /// Make a fake client to trigger session end event if CallingCard.exe isn't running.
        /// </summary>
        public static void MonitorRescueClient()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [MonitorRescueClientCallback]");

            // Each call creates a new timer without stopping a previous one.
            _rescueMonitorTimer = new System.Timers.Timer();
            _rescueMonitorTimer.Interval = 2000;
            _rescueMonitorTimer.AutoReset = true;
            _rescueMonitorTimer.Elapsed += new ElapsedEventHandler(_rescueMonitorTimer_Elapsed);
            _rescueMonitorTimer.Start();
        }

        /// <summary>
        /// Start to listen the call back message from CallingCard.exe
        /// </summary>
        public static void MonitorRescueClientCallback()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [MonitorRescueClientCallback]");

            // Launch a thread for Named Pipe Server 
            Thread pipeThread = new Thread(NamedPipeServerThread);
            pipeThread.Start();
        }

        /// <summary>
        /// Pass the call back message from CallingCard.exe to the CTS named pipe server
        /// </summary>
        /// <param name="postSessionValue"></param>
        public static void RescueClientCallbackHandler(string postSessionValue)
        {
            // Runs in the separate process started with /PostSession and waits up to 60 seconds
            // for the server.
            RunNamedPipeClient(postSessionValue, 60000);
        }

        /// <summary>
        /// Save rescue session infomation
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="channelName"></param>
        /// <param name="cfCase"></param>
        /// <returns>Return a session file's full name</returns>
        private static string SaveRescueSessionFile(string companyID, string channelName, CareforceCase cfCase)
        {
            RescueSession session = new RescueSession();
            session.CallBackApp = SupportAssistantCommon.MainAppPath +
                      @"Resources\Contact\ContactTechnicalSupport.exe";

            session.CallBackArg = @"/PostSession";
            // Comment fields are positional; their meaning is fixed by the order assigned here,
            // not by the field names.
            session.Name = RegistrationInfo.Instance.FirstName + " " + RegistrationInfo.Instance.LastName;
            session.Comment1 = RegistrationInfo.Instance.Email;
            session.Comment2 = RegistrationInfo.Instance.ProblemDescription;
            session.Comment4 = cfCase.CaseNumber;

            session.Comment3 = Product.GetProductFullName(); //Product name
            session.Comment5 = cfCase.Id; //Case ID

            session.CompanyID = companyID;
            session.ChannelName = channelName;

            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = false,
                Encoding = Encoding.UTF8
            };

            // Genrate a filename and save at %temp%
            SessionFileFullName = GetRescueSessionFileName();

            using (FileStream fs = new FileStream(SessionFileFullName, FileMode.Create, FileAccess.Write))
            {
                using (XmlWriter writer = XmlWriter.Create(fs, settings))
                {
                    //We store the setting to an xml file
                    XmlSerializer serializer = new XmlSerializer(typeof(RescueSession));
                    serializer.Serialize(writer, session);
                }
            }

            return SessionFileFullName;
        }

        /// <summary>
        /// Delete local session file
        /// </summary>
        private static void DeleteRescueSessionFile()
        {
            if (File.Exists(SessionFileFullName))
            {
                File.Delete(SessionFileFullName);
            }
        }

        #region CallingCard.exe executable paths 

        /// <summary>
        /// Get CallingCard executable path
        /// </summary>
        /// <returns>Return the location of CallingCard executable</returns>
        private static string GetCallingCardExecutablePath()
        {
            return SupportAssistantCommon.MainAppPath + @"Resources\Contact\CallingCard.exe";
        }

        /// <summary>
        /// Genrate a filename and save at %temp%
        /// </summary>
        /// <returns>Return file name</returns>
        private static string GetRescueSessionFileName()
        {
            string fileName = "";

            do
            {
                // Six-digit names; the loop retries until the name does not exist yet. A new
                // Random on each pass is seeded from the clock.
                fileName = new Random().Next(100000, 999999).ToString() + ".xml";
                fileName = System.IO.Path.GetTempPath() + fileName;
            } while (File.Exists(fileName));

            return fileName;
        }

        #endregion

        #region Named Pipe

        /// <summary>
        /// This item must be serializable for XML serialization
        /// </summary>
        public class RescueSession
        {
            public string CallBackApp;
            public string CallBackArg;
            public string Name;
            public string Comment1;
            public string Comment2;
            public string Comment3; // Product name
            public string Comment4; // Case number
            public string Comment5; // Case ID
            public string CompanyID;
            public string ChannelName;
        }

        private static void NamedPipeServerThread()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [NamedPipeServerThread]");

            // This thread never finished until CallingCard.exe (client thread) passes a message back
            string postSessionValue = "-1";
            // Only one instance is allowed, so a second server with this name in another process
            // fails to be created.
            using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1))
            {
                pipeServer.WaitForConnection();

                try
                {
                    using (StreamReader sr = new StreamReader(pipeServer))
                    {
                        // Get sessionNumber and reason.
                        postSessionValue = sr.ReadLine();
                        pipeServer.Disconnect();

                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("[RescueClientMgr] [NamedPipeServerThread] post session value: " + postSessionValue);
                    }
                }
                catch (IOException)
                {
                    // Catch the IOException that is raised if the pipe is broken or disconnected.
                }
            }

            // Runs whether or not a real message arrived, so CTS always closes after the first
            // connection.
            SessionEndHandler(postSessionValue);
        }

        /// <summary>
        /// Run client for CTS server
        /// </summary>
        private static void RunNamedPipeClient(string postSessionVal, int connectTimeout)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [RunNamedPipeClient]");

            try
            {
                // Remove CTS reboot setting after client call a back, it means rescue has been ended.
                RemoveSystemRebootSetting();

                using (NamedPipeClientStream pipeClient =
                     new NamedPipeClientStream("localhost", _pipeName, PipeDirection.Out, PipeOptions.None))
                {
                    using (StreamWriter sw = new StreamWriter(pipeClient))
                    {
                        // Connect to the CTS named pipe server
                        pipeClient.Connect(connectTimeout);

                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("[RescueClientMgr] [RunNamedPipeClient] Call back message has been passed to CTS.");

                        sw.AutoFlush = true;
                        sw.WriteLine(postSessionVal);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("[RescueClientMgr] [RunNamedPipeClient] Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Delete the session file and close CTS
        /// </summary>
        /// <param name="postSessionValue">session number + reason</param>
        public static void SessionEndHandler(string postSessionValue)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [SessionEndHandler]");

            DeleteRescueSessionFile();

            // Marshals onto the UI thread, because this is called from the pipe thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainWindowVM mainWindowVM = (Application.Current.MainWindow as MainWindow).DataContext as MainWindowVM;
                if (mainWindowVM != null)
                    mainWindowVM.OnCloseCommand();
            });
        }

        private static void _rescueMonitorTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A zero wait still sleeps one second before reporting "not running".
            if (RescueClientIsRunning(0))
                return;

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [_rescueMonitorTimer_Elapsed] Rescue is not running! CTS should exit by call back or by itself.");

            // Closed before the sleep so later ticks stop running; a tick already in flight can
            // still get through.
            _rescueMonitorTimer.Close();

            // Gives a real callback a head start before the fake one.
            Thread.Sleep(2000);

            // Make a fake client to trigger session end, in case rescue client doesn't call back CTS
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[RescueClientMgr] [_rescueMonitorTimer_Elapsed] Make a fake client to trigger session end event just in case if rescue client doesn't call back CTS.");
            // Sends the same "-1" as a broken pipe; if the server has already closed, the
            // zero-timeout connect just fails and is logged.
            RunNamedPipeClient("-1", 0);
        }

        #endregion

        #region System reboot setting to close CTS when Windows updates complete and reboots

        public static bool RescueLaunchedByCTS { get; private set; }
        public static string SessionFileFullName { get; set; }
        public static DateTime RescueStartTime { get; set; }

        public static void SetSystemRebootSetting()
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

                if (regKey == null)
                    return;

                // An existing CTS entry is never overwritten, so the first session's arguments are
                // kept.
                if (!string.IsNullOrEmpty((string)regKey.GetValue("CTS", "")))
                    return;

                App currentApp = Application.Current as App;

                string ctsExe = SupportAssistantCommon.MainAppPath + @"Resources\Contact\ContactTechnicalSupport.exe";
                // Passes both start times, the session file and CFPerf, so the instance that
                // starts after a reboot can carry on with the same session.
                string ctsReboot =
                    String.Format("\"{0}\" /LMIChatReboot \"{1}\" \"{2}\" \"{3}\" \"{4}\"", ctsExe, currentApp.ServiceStartTime, RescueStartTime, SessionFileFullName, IISReport.CFPerf);

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("[RescueClientMgr] [SetSystemRebootSetting] Set CTS reboot setting: " + ctsReboot);

                regKey.SetValue("CTS", ctsReboot);
            }
            catch (Exception)
            {
            }
        }

        public static void RemoveSystemRebootSetting()
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

                if (regKey == null)
                    return;

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("[RescueClientMgr] [SetSystemRebootSetting] Delete CTS reboot setting");

                // Throws if the value is missing; the empty catch turns that into a no-op.
                regKey.DeleteValue("CTS");
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
