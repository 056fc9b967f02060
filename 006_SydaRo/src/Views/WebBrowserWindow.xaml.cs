/*
 * Hosts a Windows Forms web browser in its own window and keeps that window laid over a placement
 * element inside a VideoPlayer window. The constructor subscribes to the owner's LocationChanged
 * and the target's SizeChanged, and each of these events re-runs OnSizeLocationChanged to
 * recompute the browser's screen rectangle. When a page finishes loading, its title is pushed to
 * the VideoPlayer's WindowTitle and placement is recomputed.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using forms = System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

using SydaRo.Utils;

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for WebBrowserWindow.xaml
    /// </summary>
    public partial class WebBrowserWindow : Window
    {
        /// <summary>
        /// Set only when the placement target's window is a VideoPlayer; title updates go through
        /// it.
        /// </summary>
        private VideoPlayer _owner;
        private FrameworkElement _placementTarget;

        public forms.WebBrowser WebBrowser { get { return this.wbMain; } }

        public WebBrowserWindow(FrameworkElement placementTarget)
        {
            InitializeComponent();
            this._placementTarget = placementTarget;
            var ow = Window.GetWindow(placementTarget);
            this._owner = ow as VideoPlayer;
            // These handlers keep the browser window on top of the target as the owner moves or
            // the target resizes.
            ow.LocationChanged += (d, e) =>
            {
                this.OnSizeLocationChanged();
            };
            this._placementTarget.SizeChanged += (d, e) =>
            {
                this.OnSizeLocationChanged();
            };
            wbMain.ScriptErrorsSuppressed = true;
            wbMain.DocumentCompleted += new forms.WebBrowserDocumentCompletedEventHandler(WbMain_DocumentCompleted);
            wbMain.IsWebBrowserContextMenuEnabled = false;
            wbMain.AllowWebBrowserDrop = false;
            // Show the browser window over its owner once the owner is visible
            if(ow.IsVisible)
            {
                this.Owner = ow;
                this.Show();
            }
            else
                ow.IsVisibleChanged += (d, e) =>
                {
                    try
                    {
                        if (ow.IsVisible)
                        {
                            this.Owner = ow;
                            this.Show();
                        }
                    }
                    catch { }
                };
        }

        void WbMain_DocumentCompleted(object sender, forms.WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                var doc = wbMain.Document;
                wbMain.Focus();
                doc.Body.Focus();

                // Set Video Window Title
                forms.HtmlElementCollection t = doc.GetElementsByTagName("title");
                // Only the first title element is used, and its text is HTML-decoded so entities
                // show as characters.
                if (t != null && t.Count > 0)
                {
                    var elem = t[0];
                    _owner.WindowTitle = HttpUtility.HtmlDecode(elem.InnerText);
                }
            }
            catch { }

            // Falls back to the localized title when the page has none, or when the WindowTitle
            // setter skipped a redirection title and left it empty.
            if (string.IsNullOrEmpty(_owner.WindowTitle))
                _owner.WindowTitle = SydaRo.Utils.Localization.GetLocalizedEntry("txtVideoWindowTitle", "", "");
            
            OnSizeLocationChanged();
        }

        private void OnSizeLocationChanged()
        {
            try
            {
                // Find window pos and size relative to [_placementTarget]
                Point pos = _placementTarget.TranslatePoint(new Point(0, 0), Owner);
                // The title-bar height is scaled by 0.85 and fixed offsets are applied. For
                // example, a normal owner of 800x600 with a 30-pixel title bar gives 779 by 600 -
                // 25.5 + 16 = 590.5.
                const double RatioXYWin10 = 0.85;
                Point siz = Owner.WindowState == WindowState.Maximized ? new Point(Owner.ActualWidth - 5, Owner.ActualHeight - Win32.HeightOfTitleBarPhysical * RatioXYWin10 - 10) 
                    : new Point(Owner.ActualWidth - 21, Owner.ActualHeight - Win32.HeightOfTitleBarPhysical * RatioXYWin10 + 16);

                // Convert to physical pixels
                HwndSource ownerSource = (HwndSource)PresentationSource.FromVisual(Owner);
                var transform = ownerSource.CompositionTarget;
                // Converts device-independent units to device pixels; at 150% scaling, a width of
                // 779 becomes 1168.5.
                pos = transform.TransformToDevice.Transform(pos);
                siz = transform.TransformToDevice.Transform(siz);

                // Local pos to screen pos
                Win32.POINT posInScreen = new Win32.POINT(pos);
                // MoveWindow needs screen coordinates, so the position relative to the owner's
                // client area is converted here.
                Win32.ClientToScreen(ownerSource.Handle, ref posInScreen);

                // Size in pixels
                Win32.POINT sizInPixel = new Win32.POINT(siz);

                // Update Browser Window
                HwndSource wsource = (HwndSource)PresentationSource.FromVisual(this);
                Win32.MoveWindow(wsource.Handle, posInScreen.X, posInScreen.Y, sizInPixel.X, sizInPixel.Y, true);
            }
            catch
            {
            }
        }
    }
}
