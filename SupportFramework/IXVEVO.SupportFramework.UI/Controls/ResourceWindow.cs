using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>
    /// The body of a framework window: the page its view model shows (WindowContent) and, above it,
    /// the overlay (OverlayContent, visible by IsOverlayVisible). InitializeWindow titles the window
    /// from the view model's Title.
    /// </summary>
    public class ResourceWindow : UserControl
    {
        public ResourceWindow()
        {
            var page = new ContentControl();
            page.SetBinding(ContentProperty, "WindowContent");
            var overlay = new ContentControl { Visibility = Visibility.Collapsed };
            overlay.SetBinding(ContentProperty, "OverlayContent");
            overlay.SetBinding(VisibilityProperty, "IsOverlayVisible");
            var grid = new Grid();
            grid.Children.Add(page);
            grid.Children.Add(overlay);
            Content = grid;
        }

        public void InitializeWindow(Window window)
        {
            window.SetBinding(Window.TitleProperty, new Binding("Title"));
        }
    }
}
