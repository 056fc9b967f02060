/*
 * Runs the contact window. The constructor picks the first page from the configured contact type,
 * and Next then swaps page view models in and out of WindowContent or shows an overlay for errors
 * and out-of-hours notices. Zoom values set on this view model are pushed to whichever input page
 * (InformVM or ServiceCenterLocatorVM) it still holds, so those references and the zoom fields
 * together keep page fonts in step with the window. OutsideWorkingHoursVM backs the out-of-hours
 * overlay: it reads its hours from this window's ServiceInfo when present, and its close command
 * ends the application.
 */
using System;
using System.Threading;
using System.Windows.Media;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.AppProperties;
using ContactTechnicalSupport.Model;
using System.Management;
using System.Windows;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>
    /// Each page view model is built with this instance as its only constructor argument.
    /// </summary>
    public class MainWindowVM : ContactWindowBaseVM
    {
        #region Variables
        /// <summary>
        /// Named auto-reset event in the Global namespace, created unsignaled; the field keeps this
        /// process's handle to the kernel object open.
        /// </summary>
        private WaitHandle _mainWindowHandle = null;
        /// <summary>
        /// Base input font size; each input page gets this times _winZoomValue, e.g. 15.0 × 1.2 =
        /// 18.0.
        /// </summary>
        private double _normalFontSize = 15.0;

        private ViewModelBase _windowContent = null;
        private string _step3Text = null;
        private GeneralTransform _winZoomInverse = null;
        /// <summary>
        /// Starts at 0.0, so a page created before WinZoomValue is first set gets InputFontSize 0
        /// until the setter runs.
        /// </summary>
        private double _winZoomValue = 0.0;
        /// <summary>
        /// Set when Next shows STEP_1 or SERVICE_CENTER_LOCATOR and cleared together on STEP_2 and
        /// STEP_3, after which zoom changes no longer reach those pages.
        /// </summary>
        private InformVM _informPage = null;
        private ServiceCenterLocatorVM _ServiceCenterLocator = null;
        #endregion

        #region Constructors
        public MainWindowVM()
        {
            bool hasExisting = false;
            _mainWindowHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\ContactMainWindowEvent", out hasExisting);
            // CCLS_QUERY for the four chat and call types, STEP_3 for reboot and callback chat,
            // the locator page for the locator type, and STEP_1 for every other type.
            if (UIFeature.CTSType == CTSTypes.LMIChat || UIFeature.CTSType == CTSTypes.CallMe || UIFeature.CTSType == CTSTypes.CallHP || UIFeature.CTSType == CTSTypes.Call)
                Next(ContactPageID.CCLS_QUERY);
            else if (UIFeature.CTSType == CTSTypes.LMIChatReboot || UIFeature.CTSType == CTSTypes.LMIChatCallback)
                Next(ContactPageID.STEP_3);
            else if (UIFeature.CTSType == CTSTypes.Service_Center_Locator)
                Next(ContactPageID.SERVICE_CENTER_LOCATOR);
            else
                Next(ContactPageID.STEP_1);
        }
        #endregion

        #region Properties
        public ViewModelBase WindowContent
        {
            get
            {
                return _windowContent;
            }
            set
            {
                if (_windowContent != value)
                {
                    _windowContent = value;
                    // Notifies only when a different instance is assigned, so re-assigning the
                    // current page does not refresh the view.
                    OnPropertyChanged("WindowContent");
                }
            }
        }
        public ExceptionInfo ExceptionDetail { get; set; }
        /// <summary>
        /// Translated once and cached: CallMe gets the case information text, every other type the
        /// chat step text. An empty translation is not cached and is looked up again on the next
        /// read.
        /// </summary>
        public string Step3Text
        {
            get
            {
                if (string.IsNullOrEmpty(_step3Text))
                {
                    if (UIFeature.CTSType == CTSTypes.CallMe)
                        _step3Text = localize.getResourceTranslation("CON_CaseInfo");
                    else
                        _step3Text = localize.getResourceTranslation("CON_Chat_Step3");
                }
                return _step3Text;
            }
        }
        public CacheFile ServiceInfo { get; set; }
        public CareforceCase CFCaseInfo { get; set; }

        /// <summary>
        /// Stored and forwarded to both held pages without a notification of its own; pages created
        /// later copy the stored value in Next.
        /// </summary>
        public GeneralTransform WinZoomInverse
        {
            get
            {
                return _winZoomInverse;
            }
            set
            {
                _winZoomInverse = value;
                if (_informPage != null)
                {
                    _informPage.WinZoomInverse = value;
                }
                if (_ServiceCenterLocator != null)
                {
                    _ServiceCenterLocator.WinZoomInverse = value;
                }
            }
        }
        /// <summary>
        /// Each set recomputes the held pages' input font size, e.g. zoom 1.25 gives 15.0 × 1.25 =
        /// 18.75.
        /// </summary>
        public double WinZoomValue
        {
            get
            {
                return _winZoomValue;
            }
            set
            {
                _winZoomValue = value;
                if (_informPage != null)
                {
                    _informPage.InputFontSize = _normalFontSize * _winZoomValue;
                }
                if (_ServiceCenterLocator != null)
                {
                    _ServiceCenterLocator.InputFontSize = _normalFontSize * _winZoomValue;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Content pages replace WindowContent and update _currentPageID. EXCEPTION and
        /// OUTSIDE_WORKING_HOURS only place an overlay over the current page and leave both
        /// unchanged. IDs without a case are ignored.
        /// </summary>
        public void Next(ContactPageID nextPageID)
        {
            switch (nextPageID)
            {
                case ContactPageID.CCLS_QUERY:
                    _currentPageID = ContactPageID.CCLS_QUERY;
                    WindowContent = new CCLSQueryVM(this);
                    break;
                case ContactPageID.SERVICE_CENTER_LOCATOR:
                    _currentPageID = ContactPageID.SERVICE_CENTER_LOCATOR;
                    // A new view model is built on every visit and given the current zoom before
                    // it is shown.
                    _ServiceCenterLocator = new ServiceCenterLocatorVM(this);
                    _ServiceCenterLocator.WinZoomInverse = _winZoomInverse;
                    _ServiceCenterLocator.InputFontSize = _normalFontSize * _winZoomValue;
                    WindowContent = _ServiceCenterLocator;
                    break;
                case ContactPageID.STEP_1:
                    _currentPageID = ContactPageID.STEP_1;
                    _informPage = new InformVM(this);
                    _informPage.WinZoomInverse = _winZoomInverse;
                    _informPage.InputFontSize = _normalFontSize * _winZoomValue;
                    WindowContent = _informPage;
                    break;
                case ContactPageID.STEP_2:
                    _currentPageID = ContactPageID.STEP_2;
                    TransferVM transfer = new TransferVM(this);
                    WindowContent = transfer;
                    _informPage = null;
                    _ServiceCenterLocator = null;
                    break;
                case ContactPageID.STEP_3:
                    _currentPageID = ContactPageID.STEP_3;
                    WindowContent = new ConnectVM(this);
                    _informPage = null;
                    _ServiceCenterLocator = null;
                    break;
                case ContactPageID.EXCEPTION:
                    // The overlay content and its view model are set before visibility is turned
                    // on.
                    IXVEVO.SupportFramework.UI.Navigation.Navigator.SetOverlayContent(new ContactTechnicalSupport.Controls.Exception()
                    { DataContext = new ExceptionVM(this) });
                    IXVEVO.SupportFramework.UI.Navigation.Navigator.SetOverlayVisibility(true);
                    break;
                case ContactPageID.OUTSIDE_WORKING_HOURS:
                    IXVEVO.SupportFramework.UI.Navigation.Navigator.SetOverlayContent(new ContactTechnicalSupport.Controls.OutsideWorkingHours()
                    { DataContext = new OutsideWorkingHoursVM(this) });
                    IXVEVO.SupportFramework.UI.Navigation.Navigator.SetOverlayVisibility(true);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }

    public class OutsideWorkingHoursVM : ViewModelBase
    {
        private string _workingHours;
        /// <summary>
        /// Fixed at construction: ServiceInfo.GetWorkingHours(0) when the window has service info,
        /// otherwise the registration option's Time.
        /// </summary>
        public OutsideWorkingHoursVM(MainWindowVM mainWindow)
        {
            _workingHours = mainWindow.ServiceInfo != null ? mainWindow.ServiceInfo.GetWorkingHours(0) : RegistrationInfo.Instance.OptionSelect.Time;
        }

        /// <summary>
        /// CallMe and CallHP get an acknowledgement label; all other types get a plain close label.
        /// </summary>
        public string CloseButtonText 
        {
            get
            {
                if (UIFeature.CTSType == CTSTypes.CallMe || UIFeature.CTSType == CTSTypes.CallHP)
                    return localize.getResourceTranslation("GLB_Acknowledgment");
                else
                    return localize.getResourceTranslation("GLB_Close");
            }
        }
        public string WorkingHours { get { return _workingHours; } }
        public string WorkingHoursTip 
        {
            get 
            {
                // The translated title is formatted with an empty string, so its {0} placeholder,
                // if any, comes out empty.
                return string.Format(localize.getResourceTranslation("CON_CallInfo_title"), "");
            }
        }

        ContactTechnicalSupport.CommonHelp.RelayCommand _closeCommand = null;
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new ContactTechnicalSupport.CommonHelp.RelayCommand(
                        (param) =>
                        {
                            this.OnRequestClose();
                        }
                        );
                }
                return _closeCommand;
            }
        }

        /// <summary>
        /// Shuts down the whole application, not just the overlay.
        /// </summary>
        private void OnRequestClose()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
