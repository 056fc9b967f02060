/*
 * Sets the main window's height limits by contact type: for the Call type the height is pinned to
 * 392 while the window is restored, and that cap is lifted while it is maximized; other types open
 * at 540 with a 500 minimum.
 */
using IXVEVO.SupportFramework.UI.Controls;
using System.Windows;
using ContactTechnicalSupport.Model;


namespace ContactTechnicalSupport
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {          
            InitializeComponent();
            if (UIFeature.CTSType == CTSTypes.Call)
            {
                MinHeight = 392;
                Height = 392;
                MaxHeight = 392;
            }
            else
            {
                Height = 540;
                MinHeight = 500;
            }

            MainResourceWindow.InitializeWindow(this);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (UIFeature.CTSType == CTSTypes.Call)
            {
                if (WindowState == WindowState.Maximized)
                {
                    // Raising MaxHeight to the primary screen height lets a maximized Call window
                    // fill the screen; restoring it puts the 392 cap back.
                    MaxHeight = SystemParameters.PrimaryScreenHeight;
                }
                else if (WindowState == WindowState.Normal)
                {
                    MaxHeight = 392;
                }
            }
        }
    }
}
