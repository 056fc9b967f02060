/*
 * Code-behind for an offer-details overlay. AssociatedProduct is a public field that any caller
 * may assign. The exit handler records OfferDetailsExit unless the sample UI is simulated, then
 * hides the overlay.
 */
using SydaRo.Models;
using SydaRo.Resources.Controls;
using SydaRo.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for OfferDetails.xaml
    /// </summary>
    public partial class OfferDetails : UserControl
    {
        public GenericProductBase AssociatedProduct;

        public OfferDetails()
        {
            InitializeComponent();
        }

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Metrics
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.OfferDetailsExit);

            WarrantyWindow.HideOverlay(this);
        }
    }
}
