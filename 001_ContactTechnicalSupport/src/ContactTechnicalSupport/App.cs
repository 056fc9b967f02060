using IXVEVO.SupportFramework.Common.Utilities;
using ContactTechnicalSupport.Model;
using ContactTechnicalSupport.ViewModel;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.SystemInformation;
using IXVEVO.SupportFramework.HPSFReporting;
using IXVEVO.SupportFramework.HPSFReporting.AppExceptionReporting;
using IXVEVO.SupportFramework.ServiceManager.Interfaces;
using System;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ContactTechnicalSupport
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public class App : Application
    {
        // for active CTS
        private WaitHandle _activeHandle;
        private RegisteredWaitHandle _registeredActiveHandle;

        private bool _rebootDuringLMIChat = false;

        // record service start time
        private DateTime _serviceStartTime;
        // record new request times
        private int _newRequest = 0;
        // record problem description
        private string _problemDescription;
        // Record MainWindow.
        private MainWindow _mainWindow;
        private SCLMap _SCLMap;
        private bool _appToExit = false;

        /// <summary>
        /// Set Problem Descriptiont.
        /// </summary>
        public string ProblemDescription
        {
            set 
            {
                this._problemDescription = value;
            }
        }

        // record whether app is going to exit or not
        public bool AppToExit
        {
            get 
            {
                return _appToExit;
            }
            set
            {
                _appToExit = value;
            }
        }

        // record service start time
        public DateTime ServiceStartTime
        {
            get { return _serviceStartTime; }
        }

        #region App Method
        /// <summary>
        /// Constructor.
        /// </summary>
        public App()
        {
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            this.Startup += App_Startup;
            this.Exit += App_Exit;
        }

        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(
                    "[App] [Current_DispatcherUnhandledException] " + e.ToString());
            }

            e.Handled = true;
            Environment.Exit(0);
        }

        #region Initial
        /// <summary>
        /// Initial performing services.
        /// This method must call from main-thread.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            //Show Usage
            if (e.Args.Length == 0)
            {
                Environment.Exit(0);
            }

            if (e.Args.Length >= 2 && e.Args[0] == "/New" && e.Args[1] == ContactOptionType.SERVICE_CENTER_LOCATOR)
            {
                System.Windows.Forms.WebBrowser web = new System.Windows.Forms.WebBrowser();
                if (web.Version.Major < 10)
                {
                    MessageBox.Show("Service Center Locator use the google maps api which does not support this low version of IE, please upgrade your IE to latest version. E.G. IE 11");
                    Environment.Exit(0);
                }
            }

            //Add Security: special for Windows7
            try
            {
                //for client connect to HTTPS host
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch
            {
            }

            // Init service interface
            InitServiceInterface();

            try
            {
                // Initialize the mode of CTS (normal mode, error mode, callback mode).
                IndentifyServiceType(e.Args);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("------------------------------ App_Startup ------------------------------");
                    DebugLog.LogDebugMessage("[App] [App_Startup] CTS inner type: " + UIFeature.CTSType.ToString());
                }

                // ERROR - first argument is neither "/New" nor "/PostSession"
                if (UIFeature.CTSType == CTSTypes.NONE)
                {
                    Environment.Exit(0);
                    return;
                }

                if (UIFeature.CTSType == CTSTypes.LMIChatCallback)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[App] [App_Startup] LMIChatCallback");
                    }

                    string originalCallbackParameter;
                    originalCallbackParameter = e.Args.Length > 1 ? e.Args[1] : "-1";
                    if (System.Windows.Forms.SystemInformation.BootMode == System.Windows.Forms.BootMode.Normal)
                    { 
                        RescueClientMgr.RescueClientCallbackHandler(originalCallbackParameter);
                        Environment.Exit(0);
                    }
                    else
                    {
                        if (LoadLMIChatRebootInfo())
                        {
                            CreateMainWindow(false);
                            RescueClientMgr.SessionEndHandler(originalCallbackParameter);
                            return;
                        }
                    }
                }

                // Does not show more than one CTS GUI.
                bool createNew;
                _activeHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\ContactTechnicalSupportEvent", out createNew);
                if (!createNew)
                {
                    Environment.Exit(0);
                }
                _registeredActiveHandle = ThreadPool.RegisterWaitForSingleObject(_activeHandle, ActiveCallback, null, -1, false);

                // CTS service start time.
                _serviceStartTime = DateTime.Now;
                LoadTranslationFile();
                SetLanguageDirection();

                if (string.IsNullOrEmpty(RegistrationInfo.Instance.SystemID))
                {
                    // Refresh system information.
                    new HPSystemInformation();
                    RegistrationInfo.Instance.SystemID =
                       String.Format("{0}{1}", Product.GetProductNumber().Replace("#",""), Product.GetSerialNumber());
                }

                if (UIFeature.CTSType == CTSTypes.LMIChat ||
                    UIFeature.CTSType == CTSTypes.CallMe ||
                    UIFeature.CTSType == CTSTypes.CallHP||
                    UIFeature.CTSType == CTSTypes.Call)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[App] [App_Startup] Create and show main window");
                    }

                    CreateMainWindow(true);
                }
                else if (UIFeature.CTSType == CTSTypes.LMIChatReboot)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[App] [AppStartup] LMIChatReboot");
                    }

                    if (!RescueClientMgr.RescueClientIsRunning(30))
                    {
                        RescueClientMgr.RemoveSystemRebootSetting();
                        Environment.Exit(0);
                    }
                    if (e.Args.Length > 4)
                    {
                        _serviceStartTime = Convert.ToDateTime(e.Args[1]);
                        RescueClientMgr.RescueStartTime = Convert.ToDateTime(e.Args[2]);
                        RescueClientMgr.SessionFileFullName = e.Args[3];
                        IISReport.CFPerf = e.Args[4];
                        IISReport.CFStatus = "1";
                        IISReport.ChatStatus = "1";
                    }

                    CreateMainWindow(false);
                    RescueClientMgr.MonitorRescueClientCallback();
                    RescueClientMgr.MonitorRescueClient();
                }
                else if (UIFeature.CTSType == CTSTypes.Service_Center_Locator)
                {
                    CreateMap();
                }
                else
                {
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Environment.Exit(0);
            }
        }

        #endregion

        #region Step5 Finish

        /// <summary>
        /// Finish CTS. Clean resource.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                if (ServicePointManager.ServerCertificateValidationCallback != null)
                {
                    ServicePointManager.ServerCertificateValidationCallback = null;
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[App] [App_Exit]");
                }

                if (_rebootDuringLMIChat)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[App] [App_Exit] Reboot during LMI chat. Don't send report now.");
                    }
                    return;
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[App] [App_Exit] Send ceement report.");
                }
                SendReport();

                if (UIFeature.CTSType == CTSTypes.LMIChat || 
                    UIFeature.CTSType == CTSTypes.LMIChatCallback ||
                    UIFeature.CTSType == CTSTypes.CallMe ||
                    UIFeature.CTSType == CTSTypes.CallHP ||
                    UIFeature.CTSType == CTSTypes.LMIChatReboot)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[App] [App_Exit] Send IIS report.");
                    }
                    IISReport.SendCTSReport();
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[App] [App_Exit] Callback HPSA");
                }
                UIFeature.ActiveHPSA();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[App] [App_Exit] Unregister Global named event Global\\ContactTechnicalSupportEvent");
                }
                //unregister global active event
                if (_registeredActiveHandle != null)
                {
                    _registeredActiveHandle.Unregister(null);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[App] [App_Exit] Exception: " + ex.Message);
                }
            }
            finally
            {
                ServiceInterface.Instance.Close();
                DebugLog.Flush(true);
            }
        }

        #endregion

        private void InitServiceInterface()
        {
            try
            {
                HPSAService objService = ServiceInterface.Instance;
            }
            catch (Exception error)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in InitServiceInterface: " + error.Message);
                }
            }
        }

        private void IndentifyServiceType(string[] args)
        {
            //Decide CTS type
            if (args == null || args.Length == 0)
            {
                UIFeature.CTSType = CTSTypes.NONE;
                return;
            }

            string arg1 = args[0];
            string arg2 = "";
            if (arg1 == "/New")
            {
                arg2 = args.Length >= 2 ? args[1] : "";
            }
            else if (arg1 == "/PostSession")
            {
                UIFeature.CTSType = CTSTypes.LMIChatCallback;
                return;
            }
            else if (arg1 == "/LMIChatReboot")
            {
                UIFeature.CTSType = CTSTypes.LMIChatReboot;
                return;
            }
            else
            {
                UIFeature.CTSType = CTSTypes.NONE;
                return;
            }

            string argHash = arg2;
            string argNotificationType = args.Length >= 3 ? args[2] : "";

            if (string.IsNullOrEmpty(argHash))
            {
                string optionSelectCommand = GetExecutableArguments(IXVEVO.SupportAssistant.Engine.Contact.RegistrationInfo.Instance.OptionSelect.Command).Trim();
                string[] arguments = optionSelectCommand.Split(' ');
                if (arguments != null && arguments.Length > 1 && arguments[0].ToLowerInvariant() == "/new")
                {
                    argHash = arguments[1].Trim();
                    argNotificationType = arguments.Length > 2 ? arguments[2].Trim().ToLowerInvariant() : "";
                }
                else
                {
                    argHash = optionSelectCommand;
                }
            }

            UIFeature.CTSType = UIFeature.GetCTSType(IXVEVO.SupportAssistant.Engine.Contact.RegistrationInfo.Instance.OptionSelect.Type, argHash, argNotificationType);
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            if (RescueClientMgr.RescueLaunchedByCTS && RescueClientMgr.RescueClientIsRunning(0))
            {
                _rebootDuringLMIChat = true;
            }
        }

        private void ActiveCallback(object state, bool timeout)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    Application.Current.MainWindow.Activate();
                    Application.Current.MainWindow.Topmost = true;
                    Application.Current.MainWindow.Topmost = false;
                    Application.Current.MainWindow.Focus();
                }));
            }
            catch (Exception ex)
            { 
                //do nothing
            }
        }

        private void CreateMainWindow(bool show)
        {
            _newRequest = 1;
            _mainWindow = new MainWindow();
            _mainWindow.DataContext = new MainWindowVM();
            Application.Current.MainWindow = _mainWindow;
            if (show)
            {
                _mainWindow.Show();
            }
            else
            {
                _mainWindow.Hide();
            }
        }

        private void CreateMap()
        {
            _newRequest = 1;
            _SCLMap = new SCLMap();
            _SCLMap.DataContext = new SCLMapVM();
            Application.Current.MainWindow = _SCLMap;
            _SCLMap.Show();
        }
        #region Localize
        /// <summary>
        /// Gets translation list file from system.
        /// </summary>
        private void LoadTranslationFile()
        {
            XmlDataProvider dataProvider = Current.FindResource("App_Trans") as XmlDataProvider;
            dataProvider.XPath = "LOCALIZATION/" + SupportAssistantCommon.UILanguage;
            Current.Properties["localize"] = dataProvider.Document;
        }
        #endregion

        #region Languages Direction
        private void SetLanguageDirection()
        {
            Style style = new Style(typeof(System.Windows.Controls.Grid));
            if (SupportAssistantCommon.IsBidirectionalLanguage)
            {
                style.Setters.Add(new Setter(FrameworkElement.FlowDirectionProperty, FlowDirection.RightToLeft));
            }
            else
            {
                style.Setters.Add(new Setter(FrameworkElement.FlowDirectionProperty, FlowDirection.LeftToRight));
            }
            Resources.Add(typeof(System.Windows.Controls.Grid), style);
        }
        #endregion

        #region SendReport
        /// <summary>
        /// Send CTS report to service.
        /// </summary>
        private bool SendReport()
        {
            try
            {
                Reporting reportToolObj = new Reporting();
                string naString = "n/a";
                string contactOption = UIFeature.OptionRealType;//Comes from EC.
                TimeSpan duration = DateTime.Now - _serviceStartTime;
                GetAssistData templateEasRpt = new GetAssistData
                {
                    Contact = string.IsNullOrEmpty(contactOption) ? naString : contactOption,
                    Problem = string.IsNullOrEmpty(_problemDescription) ? naString : _problemDescription,
                    NewRequest = _newRequest,
                    Analysis = 0,//Not conclude in CTS
                    Duration = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}",
                    duration.Days,
                    duration.Hours,
                    duration.Minutes,
                    duration.Seconds)
                };
                //Begin to send EASE report.
                if (0 != reportToolObj.sendReport(templateEasRpt))
                {
                    new HPSFException(HPSFException.SeverityLevel.WARNING, HPSFException.ExceptionType.GENERIC_EXCEPTION, new Exception(reportToolObj.getSendError())).ReportExceptionData();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                new HPSFException(HPSFException.SeverityLevel.WARNING, HPSFException.ExceptionType.GENERIC_EXCEPTION, ex).ReportExceptionData();
                return false;
            }
        }
        #endregion

        /// <summary>  
        /// Get executable program arguments.  
        /// </summary>  
        /// <param name="command">  
        /// Executable command string.  
        /// </param>  
        private string GetExecutableArguments(string command)
        {
            string[] commandParameters = command.Split(new char[] { '\"' });
            string arguments = "";
            if (1 < commandParameters.Length)
            {
                arguments = commandParameters[2];
            }
            return arguments;
        }

        /// <summary>  
        /// Get 7.19 RunOnce Information 
        /// </summary>        
        private bool LoadLMIChatRebootInfo()
        {
            RegistryKey rkRunOnce = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (rkRunOnce == null)
            {
                return false;
            }

            string runOnceCTSValue = (string)rkRunOnce.GetValue("CTS", "");
            if (string.IsNullOrEmpty(runOnceCTSValue))
            {
                return false;
            }
            string[] cmdParameters = runOnceCTSValue.Split(new char[] { '\"' });
            List<string> cmdList = new List<string>();
            for (int i = 0; i < cmdParameters.Length; i++)
            {
                string actualParameter = cmdParameters[i].Trim();
                if (!string.IsNullOrEmpty(actualParameter))
                {
                    cmdList.Add(actualParameter);
                }
            }
            if (cmdList.Count == 6)
            {
                _serviceStartTime = Convert.ToDateTime(cmdList[2]);
                RescueClientMgr.RescueStartTime = Convert.ToDateTime(cmdList[3]);
                RescueClientMgr.SessionFileFullName = cmdList[4];
                IISReport.CFPerf = cmdList[5];
                IISReport.CFStatus = "1";
                IISReport.ChatStatus = "1";
                return true;
            }
            return false;
        }
        #endregion

        #region System Method

        /// <summary>
        /// In order to start up the EntryWindow, 
        /// you must remove the StarupUri property from the App.xaml file.
        /// </summary>
        /// <param name="sender">Void.</param>
        /// <param name="e">Void.</param>
	    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            
            #line 1 "..\..\App.xaml"
            this.SessionEnding += new System.Windows.SessionEndingCancelEventHandler(this.Application_SessionEnding);
            
            #line default
            #line hidden
            System.Uri resourceLocater = new System.Uri("/ContactTechnicalSupport;component/app.xaml", System.UriKind.Relative);

            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        private bool _contentLoaded;

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            ContactTechnicalSupport.App app = new ContactTechnicalSupport.App();
            app.InitializeComponent();
            app.Run();
        }
        #endregion
    }

}
