using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelteVel.Models;

namespace TelteVel.Views.Controls
{
    /// <summary>
    /// The help page when no sound was heard: driver repair, the Easy Fix result, the virtual agent
    /// (or help article), contact support and the way back to the test.
    /// </summary>
    public partial class AudioInfo : UserControl
    {
        public AudioInfo()
        {
            InitializeComponent();
            // Needs CommonUtils.AudioCheckObj, which TestRunning creates; the report is read once,
            // when the page is made.
            EasyFixCauses.ItemsSource = CommonUtils.AudioCheckObj.ReadEasyFixReport().RootCauseInformation;
            CommonUtils.SetVirtualAgentHyperLink(VirtualAgentText, "AC_Virtual_Agent_Text");
            CommonUtils.ChangeVirtualAgentIcon(VirtualAgentImage, VirtualAgentButton, 32, 32);
            // Repair is offered only while no driver install has succeeded in this session.
            RepairDriverButton.IsEnabled = !CommonUtils.AudioDeviceDriverInstalled;
        }

        private void RepairDriverButton_Click(object sender, RoutedEventArgs e)
        {
            // Left disabled after a success; after a failure it is enabled again so the user can
            // retry.
            RepairDriverButton.IsEnabled = false;
            bool repaired = CommonUtils.AudioCheckObj.RepairDriver();
            RepairDriverResult.Text = repaired ? "The audio driver was reinstalled." : "The audio driver could not be reinstalled.";
            RepairDriverButton.IsEnabled = !repaired;
        }

        private void EasyFixCauses_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            CommonUtils.HandlePreviewMouseWheelForInnerControls((DependencyObject)sender, e);
        }

        private void VirtualAgent_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.LaunchVirtualAgent(null);
        }

        private void ContactSupport_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.ContactHPSupport();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // With no previous page the user stays on this page.
            UserControl page = CommonUtils.GetPreviousPage();
            if (page != null)
                CommonUtils.MainVMInstance.CurrentPage = page;
        }
    }
}
