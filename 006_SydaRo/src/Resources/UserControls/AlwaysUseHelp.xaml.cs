/*
 * Code-behind for a help overlay whose only behaviour is closing itself: a left mouse-up on the
 * exit button passes this control to WarrantyWindow.HideOverlay.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for AlwaysUseHelp.xaml
    /// </summary>
    public partial class AlwaysUseHelp : UserControl
    {
        public AlwaysUseHelp()
        {
            InitializeComponent();
        }

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SydaRo.Resources.Controls.WarrantyWindow.HideOverlay(this);
        }
    }
}
