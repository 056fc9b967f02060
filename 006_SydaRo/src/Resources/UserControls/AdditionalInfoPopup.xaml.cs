/*
 * Code-behind for a popup of help links. Each mouse-up handler records a metrics key unless
 * Common.IsSimulatedForSampleUI is set, and then passes the action to Common or
 * Common.AppInstance. The constructor binds the view to Localization.AdditionalInfoData and hides
 * the dispute link when Common.IsLordaRixAvailable is false. The exit handler removes the control
 * through WarrantyWindow.HideOverlay.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydaRo.Utils;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for AdditionalInfoPopup.xaml
    /// </summary>
    public partial class AdditionalInfoPopup : UserControl
    {
        public AdditionalInfoPopup()
        {
            InitializeComponent();
            //To support UI localization.
            this.DataContext = SydaRo.Utils.Localization.AdditionalInfoData;
            
            // Collapsed rather than Hidden, so the dispute link also gives up its layout space;
            // when the flag is true the link keeps whatever visibility it already has.
            if (Common.IsLordaRixAvailable == false)
            {
                this.txtLaunchDispute.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #region Events

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In the simulated sample UI no tracking call is made, but the overlay still closes.
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.AdditionalInfoExitHelp);
            SydaRo.Resources.Controls.WarrantyWindow.HideOverlay(this);
        }

        private void txtUpdateCountryCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.AdditionalInfoLaunchCountry);
            Common.AppInstance.LaunchCountrySettings();
        }

        private void txtLaunchCPActivate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.AdditionalInfoLaunchCP);
            Common.AppInstance.LaunchCPActivationURL();
        }
        private void txtLaunchDispute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.AdditionalInfoLaunchContactHP);
            // This link can only be clicked when Common.IsLordaRixAvailable was true at
            // construction, because otherwise the constructor collapses it.
            Common.OpenLordaRix("wcdispute");
        }
        private void txtLaunchHPSA_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.AdditionalInfoLaunchHPSA);
            Common.AppInstance.LaunchGetAssist();
        }
        /// <summary>
        /// Public, unlike the other handlers here; it follows the same pattern of recording a
        /// metric and then launching the action.
        /// </summary>
        public void On_HPSASettingsClick(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.AdditionalInfoLaunchHPSASettings);
            Common.AppInstance.LaunchHPSASettings();
        }

        /// <summary>
        /// On Click of link to Legal Guarranty web page.
        /// </summary>
        private void txtLegalGuarranty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.ProductInfoLaunchLegalGarrantyWebPage);
            Common.AppInstance.LaunchConsumerLegalGuarranty();
        }

        #endregion
    }
}
