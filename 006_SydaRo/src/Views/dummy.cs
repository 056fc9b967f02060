using System.Windows;

namespace SydaRo.Views
{
    /// <summary>
    /// A hidden window that keeps the application open (it shuts down when its last window
    /// closes) between the opt-in dialog closing and the status window showing.
    /// </summary>
    public class dummy : Window
    {
        public dummy()
        {
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            ShowActivated = false;
            Width = 0;
            Height = 0;
            Left = -10000;
            Top = -10000;
            Show();
            Hide();
        }
    }
}
