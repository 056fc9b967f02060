/*
 * Code-behind for a help overlay with two actions. The exit button closes it through
 * WarrantyWindow.HideOverlay without recording a metric. The settings link records
 * DontSendHelpHPSA, which is skipped in the simulated sample UI, and then calls
 * LaunchHPSASettings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydaRo.Utils;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for DontSendHelp.xaml
    /// </summary>
    public partial class DontSendHelp : UserControl
    {
        public DontSendHelp()
        {
            InitializeComponent();
        }

        #region Events

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SydaRo.Resources.Controls.WarrantyWindow.HideOverlay(this);
        }
        public void On_HPSASettingsClick(object sender, MouseButtonEventArgs e)
        {
            //Metrics
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.DontSendHelpHPSA);
            Common.AppInstance.LaunchHPSASettings();
        }

        #endregion
    }
}
