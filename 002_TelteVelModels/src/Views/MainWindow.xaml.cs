using System;
using System.Windows;
using TelteVel.Models;

namespace TelteVel.Views
{
    /// <summary>Shows the page of CommonUtils.MainVMInstance, starting with a new test page.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = CommonUtils.MainVMInstance;
            CommonUtils.MainVMInstance.CurrentPage = CommonUtils.GetTestRunningPage();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Logs whatever AudioCheckObj holds at close, i.e. the last test page's session.
            CommonUtils.LogSessionResults(CommonUtils.AudioCheckObj);
        }
    }
}
