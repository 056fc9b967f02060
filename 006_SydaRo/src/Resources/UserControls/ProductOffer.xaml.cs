/*
 * Code-behind for a product offer panel whose only behaviour is opening the app's video player
 * when the watch-video button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductOffer.xaml
    /// </summary>
    public partial class ProductOffer : UserControl
    {
        public ProductOffer()
        {
            InitializeComponent();
        }

        private void btnWatchVideo_Click(object sender, RoutedEventArgs e)
        {
            Utils.Common.AppInstance.ShowVideoPlayer();
        }
    }
}
