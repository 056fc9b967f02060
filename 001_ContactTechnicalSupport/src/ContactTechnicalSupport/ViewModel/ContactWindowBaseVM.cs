/*
 * Base view model for the contact windows: a title that depends on the contact type, commands for
 * closing and for feedback, and overlay content and visibility driven by Navigator events. Closing
 * marks the app for exit and may first show a feedback prompt; a second close while the prompt is
 * up exits at once. Derived classes set _currentPageID, which becomes the page index passed to
 * feedback.
 */
using IXVEVO.SupportFramework.UI.Navigation;
using ContactTechnicalSupport.CommonHelp;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Utilities;
using IXVEVO.SupportFramework.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXVEVO.SupportFramework.UI;
using IXVEVO.SupportFramework;
using System.Runtime.Serialization.Json;//for DataContractJsonSerializer
using System.Windows.Automation.Peers;
using IXVEVO.SupportAssistant;
using IXVEVO.SupportAssistant.Engine.Contact;

namespace ContactTechnicalSupport.ViewModel
{
    public abstract class ContactWindowBaseVM : ViewModelBase
    {
        ICommand _closeCommand;
        ICommand _feedbackCommand;
        /// <summary>
        /// Set once the feedback prompt is shown; a later close skips the prompt and exits.
        /// </summary>
        bool _feedbackOverlayIsShown = false;
        /// <summary>
        /// Starts as NULL, for which GetPageIndex returns -1.
        /// </summary>
        protected ContactPageID _currentPageID = ContactPageID.NULL;
        private UserControl _currentoverlaycontrol;
        private Visibility _overlayvisible;


        public ContactWindowBaseVM()
        {
            // Navigator passes the new value as the sender; the handlers below read it from there.
            Navigator.OverlayVisibilityChanged += new EventHandler(Navigator_OverlayVisibilityChanged);
            Navigator.OverlayContentChanged += new EventHandler(Navigator_OverlayContentChanged);
        }


        //if CTS is from LMI, title has "Chat" on the page
        //if CTS is from phone, title has "Call" on the page
        //otherwise the title is the display name of the selected option

        public string Title
        {
            get
            {
                
                // LMIChat and LMIChatReboot both give the chat title, Call gives the call title,
                // and any other type uses the selected option's display name.
                if ((UIFeature.CTSType == CTSTypes.LMIChat) || (UIFeature.CTSType == CTSTypes.LMIChatReboot))
                {
                    return localize.getResourceTranslation(@"CON_Title_Chat");
                }
                else if (UIFeature.CTSType == CTSTypes.Call)
                {
                    return localize.getResourceTranslation(@"CON_Title_Call");
                }
                else
                {
                    return RegistrationInfo.Instance.OptionSelect.DisplayName;
                }
            }
        }

        #region Commands

        public ICommand CloseCommand
        {
            get
            {
                // Created on first get and reused after that.
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(param =>
                    {
                        OnCloseCommand();
                    });
                }

                return _closeCommand;
            }
        }

        public ICommand FeedbackCommand
        {
            get
            {
                if (_feedbackCommand == null)
                {
                    _feedbackCommand = new RelayCommand(param =>
                    {
                        RunFeedback();
                    });
                }

                return _feedbackCommand;
            }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// AppToExit is set before any prompt, so it is already true whether the app exits now or
        /// after the prompt.
        /// </summary>
        public void OnCloseCommand()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(@"[ContactWindowBaseVM] [OnCloseCommand]");
            }
            //feedback dialog can show in Contact.exe on in stack
            (App.Current as App).AppToExit = true;
            //-----------------------
            if (_feedbackOverlayIsShown)
            {
                // A close while the prompt is up goes straight to shutdown.
                ExitApp(null);
                return;
            }
            try
            {
                // If this check throws, the catch falls through to ExitApp below.
                if (new CustomerFeedback().ShowFeedbackPrompt("contact"))
                {
                    _feedbackOverlayIsShown = true;

                    Application.Current.MainWindow.Show();

                    // Both callbacks passed, RunFeedbackBeforeExit and ExitApp, end by calling
                    // ExitApp.
                    IXVEVO.SupportFramework.UI.Utilities.MessageBox.Show(localize.getResourceTranslation(@"CON_Feedback"),
                        Title,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Asterisk,
                        RunFeedbackBeforeExit,
                        null,
                        null,
                        ExitApp,
                        localize.getResourceTranslation(@"GLB_Acknowledgment"),
                        "",
                        "",
                        localize.getResourceTranslation(@"GLB_CancelButtonText"));
                    // The app keeps running until a prompt callback fires.
                    return;
                }
            }
            catch
            {
                // non-critical just exit the app.                
            }

            // Reached when no prompt was shown or the prompt code threw.
            ExitApp(null);
        }

        public void RunFeedback()
        {
            // STEP_2, for example, gives CTSPageIndex.Step2 as an int; an unmapped page gives -1.
            int feedbackSource = GetPageIndex(Model.UIFeature.OptionRealType, _currentPageID);
            (new CustomerFeedback()).LaunchCustomerFeedback(feedbackSource);
        }

        /// <summary>
        /// Feedback is launched before shutdown is asked for.
        /// </summary>
        private void RunFeedbackBeforeExit(object param)
        {
            RunFeedback();
            ExitApp(null);
        }

        private void ExitApp(object param)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(@"[ContactWindowBaseVM] [ExitApp]");
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Only the six listed page IDs map to an index; every other value, NULL included, returns
        /// -1.
        /// </summary>
        public int GetPageIndex(string contactOptionType, ContactPageID contactPageID)
        {
            switch (contactPageID)
            {
                case ContactPageID.SERVICE_CENTER_LOCATOR:
                    return Convert.ToInt32(CTSPageIndex.ServiceCenterLocator);

                case ContactPageID.CCLS_QUERY:
                    return Convert.ToInt32(CTSPageIndex.CCLSQuery);

                case ContactPageID.STEP_1:
                    return Convert.ToInt32(CTSPageIndex.Step1);

                case ContactPageID.STEP_2:
                    return Convert.ToInt32(CTSPageIndex.Step2);
                case ContactPageID.STEP_3:
                    return Convert.ToInt32(CTSPageIndex.Step3);
                case ContactPageID.CHAT:
                    return Convert.ToInt32(CTSPageIndex.ChatWindow);
            }

            return -1;
        }

        #endregion
        /// <summary>
        /// Gets and Sets the content currently being shown in the overlay.
        /// </summary>
        public UserControl OverlayContent
        {
            get { return _currentoverlaycontrol; }
            // Raises PropertyChanged so bound views pick up the new overlay.
            set
            {
                _currentoverlaycontrol = value;
                OnPropertyChanged(@"OverlayContent");
            }
        }

        /// <summary>
        /// Whether the overlay is visible.
        /// </summary>
        public Visibility IsOverlayVisible
        {
            get { return _overlayvisible; }
            set
            {
                _overlayvisible = value;
                OnPropertyChanged(@"IsOverlayVisible");
            }
        }

        /// <summary>
        /// Shows or hides the overlay.
        /// </summary>
        protected virtual void Navigator_OverlayVisibilityChanged(object sender, EventArgs e)
        {
            // Only a bool sender changes visibility: true shows the overlay, false collapses it,
            // and any other sender is ignored.
            if (sender is bool)
            {
                if ((bool)sender)
                {
                    IsOverlayVisible = Visibility.Visible;
                }
                else
                {
                    IsOverlayVisible = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Sets the content to show on the overlay.
        /// </summary>
        private void Navigator_OverlayContentChanged(object sender, EventArgs e)
        {
            // A sender that is not a UserControl, null included, leaves the content unchanged.
            if (sender is UserControl)
            {
                OverlayContent = (UserControl)sender;
            }
        }
    }
}
