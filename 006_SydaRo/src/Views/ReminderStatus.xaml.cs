using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Interop;

using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;
using SydaRo.Models;
using static SydaRo.Models.warrantyInfo;
using Win32 = SydaRo.Utils.Win32;

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for ReminderStatus.xaml
    /// </summary>
    public partial class ReminderStatus : Window
    {
        #region Properties

        // Holds the choice the user makes from combo or link.
        public int userChoice;

        // Property to keep track of if user clicked the close button from windows.
        public bool UserClosingFromUI;

        // The ViewModel class for this view.
        public ViewModel.ReminderStatusVM _dataContext;

        // Holds user options available to the user for first time reminder.
        public System.Collections.Generic.List<UserOptions> cboChoices;

        // True when device status window is running as test simulator
        public bool NotTopMost = false;

        #endregion

        #region Constructor

        // ---------------------------------------------------------------------------
        // Initializes a new instance of the <see cref="ReminderStatus" /> class.
        // ---------------------------------------------------------------------------
        public ReminderStatus()
        {
            // The view model is created here and kept in _dataContext so the public methods below
            // can drive it without casting DataContext back.
            InitializeComponent();
            this.DataContext = _dataContext = new ViewModel.ReminderStatusVM();
        }
        #endregion

        #region Public Methods

        // ---------------------------------------------------------------------------
        // Initialize User Options for Reminder status and refresh view.
        // ---------------------------------------------------------------------------
        public void InitUserOptions(GenericProductBase product)
        {
            // The same list is kept in cboChoices and pushed to the view model; HideControls later
            // clears only cboChoices, so the view model keeps its copy.
            _dataContext.UserChoices = cboChoices = product.Warranty.GetUserChoices(true);
            // Refresh runs after UserChoices is set so the refreshed view already sees the new
            // choices.
            _dataContext.Refresh(product);
        }

        // ---------------------------------------------------------------------------
        // Refresh the data in the UI.
        // ---------------------------------------------------------------------------
        public void RefreshUI(GenericProductBase product)
        {
            _dataContext.Refresh(product);
        }

        // ---------------------------------------------------------------------------
        // Hide some controls in UI.
        // ---------------------------------------------------------------------------
        public void HideControls()
        {
            // The view model hides its controls first; clearing cboChoices afterwards is what
            // other code checks to skip reopening the UI and the countdown.
            _dataContext.HideControls();

            // Also reset choices to null so that we do not re-open
            // Lend Waranty is available UI and count down does not happen.
            cboChoices = null;
        }
        #endregion

        #region Event Handle
        // --------------------------------------------------------------------
        // Event handler for window loaded.
        // --------------------------------------------------------------------
        private void ReminderStatus_Loaded(object sender, RoutedEventArgs e)
        {
            // Hook the move window event.
            foreach (FrameworkElement f in new FrameworkElement[]{this.stpWait, this.productWarranty, this.productOffer.stpProductOffer,
                                                                  this.productOffer.stpCarepackInfo, this.productOffer.upgradeImage})
            {
                // Each of these elements starts a window drag on left mouse down, so the
                // borderless window can be moved from its content area.
                f.MouseLeftButtonDown += new MouseButtonEventHandler(Move_Main);
            }
            // Drag hooks on the chrome elements are wrapped one by one so a failure on one element
            // does not stop the rest from being hooked.
            foreach (FrameworkElement f in WarrantyWindowInstance.MoveableElements)
            {
                try
                {
                    f.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Move_Main);
                }
                catch (Exception) { }
            }
            foreach (FrameworkElement f in productImageUC.MoveableElements)
            {
               f.MouseLeftButtonDown += new MouseButtonEventHandler(Move_Main);
            }

            // Hook exit button.
            this.WarrantyWindowInstance.ExitButton.MouseLeftButtonUp += new MouseButtonEventHandler(btnExit_MouseLeftButtonUp);

            // Hook key up event.
            Window.GetWindow(this).KeyUp += WarrantyWindowInstance.WarrantyWindow_KeyUp;

            // Hook Offer Details link.
            productOffer.txtOfferDetailsLink.MouseLeftButtonDown += new MouseButtonEventHandler(txtOfferDetails_MouseLeftButtonUp);

            // Listen for visibility changes on Offer Details popup.
            this.offerDetailsPopup.IsVisibleChanged += new DependencyPropertyChangedEventHandler(offerDetailsPopup_IsVisibleChanged);
        }

        // --------------------------------------------------------------------
        // Event handler fires when the window closes.
        // --------------------------------------------------------------------
        private void ReminderStatus_Closing(object sender, CancelEventArgs e)
        {
            // Closing can fire before Loaded, for example when the window is closed during
            // startup; nothing below should run then.
            if (!this.IsLoaded)
                return;

            // In the sample simulator the window is never allowed to close, so nothing is shut
            // down or logged.
            if (Common.IsSimulatedForSampleUI)
            {
                e.Cancel = true;
                return;
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("ReminderStatus_Closing: UserClosingFromUI= " + UserClosingFromUI.ToString());

            // A close that did not come from one of the window's own links or buttons, and not
            // from Windows ending, is reported as a non-user close. The UI handlers set
            // UserClosingFromUI first so HandleClose is not called twice.
            if (!Common.AppInstance.WindowsEnding &&!UserClosingFromUI)
                Common.AppInstance.HandleClose(false);

            // The video window sits over this one, so it is closed and released together with it.
            if (!(Common.AppInstance.VideoWindow == null))
            {
                Common.AppInstance.VideoWindow.Close();
                Common.AppInstance.VideoWindow = null;
            }

            // The app shuts down unless the product is still loading or has no UI type; in those
            // two states closing the reminder leaves the app running. A null Warranty also shuts
            // down.
            if (Common.AppInstance.CurrentProduct.Warranty == null ||
                (Common.AppInstance.CurrentProduct.Warranty.CurrentUIType != SydaRo.Resources.Controls.WarrantyWindow.StatusType.WaitLoading &&
                 Common.AppInstance.CurrentProduct.Warranty.CurrentUIType != SydaRo.Resources.Controls.WarrantyWindow.StatusType.None)) 
            {
                Common.AppInstance.Shutdown();
                return;
            }
        }

        // --------------------------------------------------------------------
        // This function would force the window to be always visible on the screen
        // in case if any other secondary monitor was removed from the system 
        // after window is loaded.
        // --------------------------------------------------------------------
        private void ReminderStatus_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // No presentation source exists before the window has a handle, so the DPI transform
            // below is not available yet.
            System.Windows.PresentationSource source = PresentationSource.FromVisual(this);

            if (source == null)
                return;

            // The registry value is read as text and defaults to "True"; any value
            // Convert.ToBoolean cannot parse throws here.
            if (!Convert.ToBoolean(Common.WarrantyCheckerRegKey.GetValue("AutoPositionWindow", "True")))
                return;

            Screen s = System.Windows.Forms.Screen.FromHandle(
                new System.Windows.Interop.WindowInteropHelper(this).Handle);

            // Anchors the window to the bottom right of the screen it is on. WorkingArea is in
            // device pixels and M11 scales it to WPF units; for example at 150% scaling M11 is
            // about 0.667, so a 1920 wide area gives 1280 before the window width is subtracted.
            this.Left = ((s.Bounds.X + s.WorkingArea.Width) * source.CompositionTarget.TransformFromDevice.M11) - this.ActualWidth;
            // The horizontal factor M11 is also used for height, which assumes equal X and Y
            // scaling; the 6 unit offset moves the window slightly down.
            this.Top = ((s.Bounds.Y + s.WorkingArea.Height) * source.CompositionTarget.TransformFromDevice.M11) - this.ActualHeight + 6;
        }

        // ---------------------------------------------------------------------------
        // Mouse move window event.
        // ---------------------------------------------------------------------------
        private void Move_Main(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, which can happen between
                // the press and this call, so the error is ignored.
                DragMove();
            }
            catch { }
        }

        // --------------------------------------------------------------------
        // Event handler for remind me later link.
        // --------------------------------------------------------------------
        private void txtRemindLater_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
            {
                // Set before Close so the Closing handler does not report this as a non-user
                // close.
                this.UserClosingFromUI = true;
                Common.AppInstance.HandleRemindMeLater();
                this.Close();
            }
        }

        // --------------------------------------------------------------------
        // Event handler for close button.
        // --------------------------------------------------------------------
        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
            {
                this.UserClosingFromUI = true;
                // True marks the close as user initiated; Closing skips its own HandleClose call
                // because of the flag above.
                Common.AppInstance.HandleClose(true);
                this.Close();
            }
        }

        // --------------------------------------------------------------------
        // Event handler for country/language link.
        // --------------------------------------------------------------------
        private void txtUpdateCountryCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(54);

            // Settings still open in the simulator; only the tracking call is skipped there.
            Common.AppInstance.LaunchCountrySettings();
        }

        // --------------------------------------------------------------------
        // Event handler for privacy link.
        void txtPrivacyLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(55);

            Common.AppInstance.LaunchPrivacy();
        }

        // --------------------------------------------------------------------
        // Event handler for HELP ME FIX IT hyperlink.
        // --------------------------------------------------------------------
        private void txtLaunchDORDALIO_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(53);

            Common.AppInstance.LaunchGetAssist();
        }

        // --------------------------------------------------------------------
        // Event handler for retry in UI.
        // --------------------------------------------------------------------
        private void txtRetryTomorrow_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the window; no campaign task or reset happens here, unlike No Thanks.
            this.UserClosingFromUI = true;
            this.Close();
        }

        // --------------------------------------------------------------------
        // Event handler for No Thanks in UI.
        // --------------------------------------------------------------------
        private void txtRetryNoThanks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The future campaign task is scheduled before RecheckCount is reset and the window is
            // closed.
            Common.AppInstance.SetFutureCampaignTask(Common.AppInstance.CurrentProduct, "User chose no thanks");
            //Reset  RecheckCount count so that we may show notification again
            Common.AppInstance.CurrentProduct.RecheckCount = 0;

            this.UserClosingFromUI = true;
            this.Close();
        }

        // -----------------------------------------------------------------------
        // Event handler for Click Here to Activate hyperlink.
        // -----------------------------------------------------------------------
        private void txtLaunchCPActivate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(56);

            Common.AppInstance.LaunchCPActivationURL();
        }

        // -----------------------------------------------------------------------
        // Event handler for Upgrade or Extend Warranty button.
        // -----------------------------------------------------------------------
        private void btnUpgradeOrExtend_Click(object sender, RoutedEventArgs e)
        {
            Common.AppInstance.HandleUserOptions(UserOptions.UpgradeOrExtend);
        }

        // -----------------------------------------------------------------------
        // Event handler for I No Longer Use This Printer hyperlink.
        // -----------------------------------------------------------------------
        private void txtNoLongerUser_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Common.AppInstance.HandleUserOptions(UserOptions.INoLongerUseThisPrinter);
        }

        // -----------------------------------------------------------------------
        // Event handler for No thanks, dont remind me again link.
        // -----------------------------------------------------------------------
        private void txtNoThanks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.AppInstance.HandleUserOptions(UserOptions.NoThanksDontRemindMe);
        }

        // -----------------------------------------------------------------------
        // Event handler for X inside the additional info popup.
        // -----------------------------------------------------------------------
        private void btnExitPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Collapsing the overlay hides whichever popup is open, since every popup is shown
            // together with the overlay.
            this.WarrantyWindowInstance.OverlayVisibility = Visibility.Collapsed;
        }

        // -----------------------------------------------------------------------
        // Event handler for Additional info.
        // -----------------------------------------------------------------------
        private void txtAdditionalInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(62);

            // Only one popup is visible at a time; the other two are hidden before the overlay is
            // shown.
            additionalInfoPopup.Visibility = Visibility.Visible;
            offerDetailsPopup.Visibility = Visibility.Hidden;
            feedbackPopup.Visibility = Visibility.Hidden;

            this.WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
        }

        // -----------------------------------------------------------------------
        // Event handler for Feedback.
        // -----------------------------------------------------------------------
        private void txtFeedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(90);
            // Version 8 opens the external feedback dialog through reflection; version 9 or higher
            // uses the in-window popup; other versions do nothing.
            if (Common.IsHPSA8)
                DynamicInvoke.Invoke("IXVEVO.SupportFramework", "IXVEVO.SupportFramework.CustomerFeedback", "LaunchCustomerFeedback",
                                                                                                                new object[] { 1 }, null, true, false);
            else if (Common.IsHPSA9OrHigher)
            {
                feedbackPopup.Visibility = Visibility.Visible;
                additionalInfoPopup.Visibility = Visibility.Hidden;
                offerDetailsPopup.Visibility = Visibility.Hidden;
                this.WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
            }
        }

        // -----------------------------------------------------------------------
        // Event handler for Offer Details.
        // -----------------------------------------------------------------------
        private void txtOfferDetails_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
                Common.AppInstance.MetricsObj.AddTracking(80);

            offerDetailsPopup.Visibility = Visibility.Visible;
            feedbackPopup.Visibility = Visibility.Hidden;
            additionalInfoPopup.Visibility = Visibility.Hidden;

            this.WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
        }

        // -----------------------------------------------------------------------
        // Event handler for Offer Details visibilit changed,
        // To reset MinWidth once the window is closed.
        // -----------------------------------------------------------------------
        private void offerDetailsPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Restores the content grid's minimum width of 320 whenever the offer details popup is
            // hidden.
            if ((bool)e.NewValue == false)
                grdOrangeBoxContents.MinWidth = 320;
        }
        #endregion
    }
}
