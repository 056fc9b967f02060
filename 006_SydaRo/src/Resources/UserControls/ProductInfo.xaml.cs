/*
 * Code-behind for a product summary panel that sizes itself from the rendered widths of its
 * children. AdjustMaxWid is the single sizing routine. It runs when SuggestedMaxWidth changes,
 * when the container grid resizes and after every layout pass, each time with the current
 * SuggestedMaxWidth. MoveableElements exposes six child elements in a fixed order, and the country
 * link opens the Windows regional settings applet.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydaRo.Utils;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductInfo.xaml
    /// </summary>
    public partial class ProductInfo : UserControl
    {
        public ProductInfo()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Registered without metadata, so its default is Visible, and changing it runs no code
        /// here.
        /// </summary>
        public static readonly DependencyProperty ShowCountryProperty = DependencyProperty.Register("ShowCountry", typeof(Visibility), typeof(ProductInfo));
        public Visibility ShowCountry
        {
            get { return (Visibility)GetValue(ShowCountryProperty); }
            set { SetValue(ShowCountryProperty, value); }
        }

        public static readonly DependencyProperty SuggestedMaxWidthProperty = DependencyProperty.Register("SuggestedMaxWidth", typeof(double), typeof(ProductInfo), new PropertyMetadata(SuggestedMaxWidthChanged));
        public double SuggestedMaxWidth
        {
            get { return (double)GetValue(SuggestedMaxWidthProperty); }
            set { SetValue(SuggestedMaxWidthProperty, value); }
        }

        #region DPCallbacks

        /// <summary>
        /// Exceptions from unboxing the new value or from AdjustMaxWid are swallowed, so a failed
        /// pass leaves the previous MinWidth and MaxWidth in place.
        /// </summary>
        private static void SuggestedMaxWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProductInfo info = ((ProductInfo)d);
            try
            {
                AdjustMaxWid(info, (double)e.NewValue);
            }
            catch
            {
                //To avoid corner-case issues where Sender doesn't work as intented.
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// An iterator, so the named fields are read at enumeration time, in this order: image,
        /// name, product number, serial number, location, country code.
        /// </summary>
        public System.Collections.IEnumerable MoveableElements
        {
            get
            {
                yield return this.productImage;
                yield return this.txtProductName;
                yield return this.stpProductNumber;
                yield return this.stpSerialNumber;
                yield return this.txtCurrentLocation;
                yield return this.txtCountryCode;
            }
        }

        #region Local Methods

        #region Events

        private void txtUpdateCountryCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Metrics
            if (!Common.IsSimulatedForSampleUI) Common.AppInstance.MetricsObj.AddTracking(Metrics.MetricsKeys.ProductInfoLaunchCountry);

            try
            {
                // intl.cpl opens the regional settings applet, and the trailing argument selects
                // one of its tabs. A failure to start is swallowed after the metric has already
                // been recorded.
                ProcessStartInfo nPS_INFO = new ProcessStartInfo("control.exe");
                nPS_INFO.Arguments = "intl.cpl,,1";
                Process.Start(nPS_INFO);
            }
            catch
            {
                //To avoid crash in corner-case issues, just in case.
            }
        }

        /// <summary>
        /// Adjust Width_Max whenever container size changes.
        /// </summary>
        private void grdProductInfoContainer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            AdjustMaxWid(this, SuggestedMaxWidth);
        }

        /// <summary>
        /// LayoutUpdated fires after each layout pass, so the sizing is recomputed even when no
        /// size change was reported.
        /// </summary>
        private void grdProductInfoContainer_LayoutUpdated(object sender, EventArgs e)
        {
            AdjustMaxWid(this, SuggestedMaxWidth);
        }
        #endregion

        private static void AdjustMaxWid(ProductInfo thisInstance, double maxWidSuggested)
        {
            double? imgWidTotal = null;
            double? countryCodeWidTotal = null;
            
            //Below controls just to ensure that they are fit. first one is sometimes wider, but the actual text may be around 92px till '...'
            double serialNumberWidTotal;
            double productNumberWidTotal;
            
            //Note : After Rendering, Width property acquires actual width of controls
            imgWidTotal = (thisInstance.productImage.Visibility == Visibility.Visible) ? (thisInstance.productImage.ActualWidth + thisInstance.productImage.Margin.Left + thisInstance.productImage.Margin.Right) : 0;
            countryCodeWidTotal = (thisInstance.stpCountryCode.Visibility == Visibility.Visible) ? (thisInstance.stpCountryCode.ActualWidth + thisInstance.stpCountryCode.Margin.Left + thisInstance.stpCountryCode.Margin.Right) : 0;
            productNumberWidTotal = thisInstance.stpProductNumber.ActualWidth + thisInstance.stpProductNumber.Margin.Left + thisInstance.stpProductNumber.Margin.Right;
            serialNumberWidTotal = thisInstance.stpSerialNumber.ActualWidth + thisInstance.stpSerialNumber.Margin.Left + thisInstance.stpSerialNumber.Margin.Right;
            // Image, country code and the stpProductDetails margins form one total, and the
            // product number and serial number are compared against it alone. Example: an image of
            // 80+5+5, a collapsed country code and margins of 10+10 give 110; a product number of
            // 150 raises the total to 150, and a serial number of 120 does not.
            double totalWid = imgWidTotal.Value + countryCodeWidTotal.Value + thisInstance.stpProductDetails.Margin.Left + thisInstance.stpProductDetails.Margin.Right;

            if (productNumberWidTotal > totalWid)
            {
                totalWid = productNumberWidTotal;
            }
            if (serialNumberWidTotal > totalWid)
            {
                totalWid = serialNumberWidTotal;
            }

            //ASSIGN!
            if (totalWid > 20)
            {
                thisInstance.MinWidth = totalWid;
                if (maxWidSuggested > totalWid)
                {
                    thisInstance.MaxWidth = maxWidSuggested;
                }
                else
                {
                    thisInstance.MaxWidth = totalWid;
                }
            }
        }
        #endregion
    }
}
