using System.Windows;

namespace LordaRix
{
    /// <summary>
    /// Shows why LordaRix could not open a page. While it is open the program keeps running;
    /// closing it, the last window, ends the program.
    /// </summary>
    public partial class ErrorWindow : Window
    {
        /// <summary>True while an error window is shown.</summary>
        public static bool IsErrorWindowVisible { get; private set; }

        public ErrorWindow(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
            IsVisibleChanged += (sender, e) => IsErrorWindowVisible = IsVisible;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
