using System.Windows.Input;
using System.Windows.Media;
using ContactTechnicalSupport.CommonHelp;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>
    /// Step 1: the user describes the problem and accepts the terms; Next goes on to the case
    /// (step 2), or to the OutsideWorkingHours page when the contact service said the option is
    /// closed now.
    /// </summary>
    public class InformVM : ViewModelBase
    {
        readonly MainWindowVM _mainWindow;
        RelayCommand _nextCommand;
        GeneralTransform _winZoomInverse;
        double _inputFontSize;

        public InformVM(MainWindowVM mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public string ProblemDescription
        {
            get { return RegistrationInfo.Instance.ProblemDescription; }
            set
            {
                // Written to both RegistrationInfo and the App; SFDCClient takes the case
                // Description from RegistrationInfo.
                RegistrationInfo.Instance.ProblemDescription = value;
                (App.Current as App).ProblemDescription = value;
                OnPropertyChanged("ProblemDescription");
            }
        }

        public bool AcceptTermsAndConditions
        {
            // The value lives in IISReport; this property only exposes it for binding.
            get { return IISReport.AcceptTermsAndConditions; }
            set
            {
                IISReport.AcceptTermsAndConditions = value;
                OnPropertyChanged("AcceptTermsAndConditions");
            }
        }

        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand(param =>
                    {
                        // Without service info the hours can't be checked, so the user goes on to
                        // step 2; index 0 is the same entry ConnectVM uses.
                        if (_mainWindow.ServiceInfo != null && !_mainWindow.ServiceInfo.IsInsideWorkingHours(0))
                            _mainWindow.Next(ContactPageID.OUTSIDE_WORKING_HOURS);
                        else
                            _mainWindow.Next(ContactPageID.STEP_2);
                    });
                }
                return _nextCommand;
            }
        }

        /// <summary>
        /// Set from outside; like InputFontSize, it raises PropertyChanged on every set, even with
        /// an unchanged value.
        /// </summary>
        public GeneralTransform WinZoomInverse
        {
            get { return _winZoomInverse; }
            set
            {
                _winZoomInverse = value;
                OnPropertyChanged("WinZoomInverse");
            }
        }

        public double InputFontSize
        {
            get { return _inputFontSize; }
            set
            {
                _inputFontSize = value;
                OnPropertyChanged("InputFontSize");
            }
        }
    }
}
