using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>
    /// The body of a framework window: the page its view model shows (WindowContent) and, above it,
    /// the overlay (OverlayContent, visible by IsOverlayVisible). InitializeWindow titles the window
    /// from the view model's Title, and the window's first close runs its CloseCommand instead.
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
            bool closing = false;
            window.Closing += (sender, e) =>
            {
                var property = window.DataContext == null ? null : window.DataContext.GetType().GetProperty("CloseCommand");
                var command = property == null ? null : property.GetValue(window.DataContext) as ICommand;
                if (closing || command == null)
                    return;
                closing = true;
                e.Cancel = true;
                window.Dispatcher.BeginInvoke(new Action(() => command.Execute(null)));
            };
        }
    }
}
