using System;
using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Navigation
{
    /// <summary>
    /// The overlay of the framework's windows: setting its content or visibility raises the event
    /// with the new value as the sender (a UserControl, a bool), which the window's view model shows.
    /// </summary>
    public static class Navigator
    {
        public static event EventHandler OverlayContentChanged;

        public static event EventHandler OverlayVisibilityChanged;

        public static void SetOverlayContent(UserControl content)
        {
            var handler = OverlayContentChanged;
            if (handler != null)
                handler(content, EventArgs.Empty);
        }

        public static void SetOverlayVisibility(bool visible)
        {
            var handler = OverlayVisibilityChanged;
            if (handler != null)
                handler(visible, EventArgs.Empty);
        }
    }
}
