/*
 * Code-behind for the product warranty panel; it only loads its XAML.
 */
using System.Windows.Controls;
using SydaRo.Utils;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductWarranty.xaml
    /// </summary>
    public partial class ProductWarranty : UserControl
    {
        public ProductWarranty()
        {
            InitializeComponent();
        }
    }
}
