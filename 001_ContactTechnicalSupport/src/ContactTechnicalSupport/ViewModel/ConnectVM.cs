using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>
    /// Step 3: the agent chat starts the remote-support client with the queue the contact service
    /// named and the case (a failure shows the Exception page); the call flows show the number to
    /// call, the fee and the case number. After a reboot or a callback the client runs already.
    /// </summary>
    public class ConnectVM : ViewModelBase
    {
        readonly MainWindowVM _mainWindow;

        public ConnectVM(MainWindowVM mainWindow)
        {
            _mainWindow = mainWindow;
            if (UIFeature.CTSType != CTSTypes.LMIChat)
                return;

            CacheFile serviceInfo = mainWindow.ServiceInfo;
            if (serviceInfo != null && RescueClientMgr.LaunchRescueClient(serviceInfo.GetCompanyID(0), serviceInfo.GetChannelName(0), mainWindow.CFCaseInfo ?? new CareforceCase()))
            {
                RescueClientMgr.SetSystemRebootSetting();
                RescueClientMgr.MonitorRescueClientCallback();
                RescueClientMgr.MonitorRescueClient();
            }
            else
            {
                IISReport.ChatStatus = "2";
                mainWindow.ExceptionDetail = new ExceptionInfo(new ErrorInfo("The remote support client did not start", ErrorCode.UNKNOWN, false), ContactPageID.END);
                mainWindow.Next(ContactPageID.EXCEPTION);
            }
        }

        public string Step3Text
        {
            get { return _mainWindow.Step3Text; }
        }

        public string PhoneNumber
        {
            get { return _mainWindow.ServiceInfo == null ? RegistrationInfo.Instance.OptionSelect.Phones : _mainWindow.ServiceInfo.GetPhoneNumber(0); }
        }

        public string Fee
        {
            get { return _mainWindow.ServiceInfo == null ? "" : _mainWindow.ServiceInfo.GetFee(0); }
        }

        public string CaseNumber
        {
            get { return UIFeature.CFCaseNumber; }
        }
    }
}
