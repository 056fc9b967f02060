/*
 * Code-behind for a product picture and name; MoveableElements lazily yields productImage and then
 * txtProductName each time it is enumerated.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductImage.xaml
    /// </summary>
    public partial class ProductImage : UserControl
    {
        public ProductImage()
        {
            InitializeComponent();
        }

        public System.Collections.IEnumerable MoveableElements
        {
            get
            {
                yield return this.productImage;
                yield return this.txtProductName;
            }
        }
    }
}
