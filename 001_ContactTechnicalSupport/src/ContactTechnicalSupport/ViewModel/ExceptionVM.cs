using System.Windows;
using System.Windows.Input;
using ContactTechnicalSupport.CommonHelp;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.UI.Navigation;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>
    /// The Exception page over the window: the error's text (its detail only in test mode), reported
    /// to the contact service with the sequence of the query it followed; Close goes to the page
    /// the error names, END ends the program.
    /// </summary>
    public class ExceptionVM : ViewModelBase
    {
        readonly MainWindowVM _mainWindow;
        readonly ExceptionInfo _exception;
        RelayCommand _closeCommand;

        public ExceptionVM(MainWindowVM mainWindow)
        {
            _mainWindow = mainWindow;
            _exception = mainWindow.ExceptionDetail ?? new ExceptionInfo(new ErrorInfo("", IXVEVO.SupportAssistant.Engine.Contact.ErrorCode.UNKNOWN, false), ContactPageID.END);
            IISReport.errMsg = _exception.ErrorInfo.ErrorCode;
            if (mainWindow.ServiceInfo != null && !string.IsNullOrEmpty(mainWindow.ServiceInfo.Sequence))
                CCLSClient.SendErrorReport(mainWindow.ServiceInfo.Sequence, _exception.ErrorInfo.ErrorCode);
        }

        public string Title
        {
            get { return localize.getResourceTranslation("CON_Exception_title"); }
        }

        public string ErrorCode
        {
            get { return _exception.ErrorInfo.ErrorCode; }
        }

        public string Message
        {
            get { return SupportAssistantCommon.IsTestMode ? _exception.ErrorInfo.Message : ""; }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(param =>
                    {
                        Navigator.SetOverlayVisibility(false);
                        if (_exception.NextPage == ContactPageID.END)
                            Application.Current.Shutdown();
                        else
                            _mainWindow.Next(_exception.NextPage);
                    });
                }
                return _closeCommand;
            }
        }
    }
}
