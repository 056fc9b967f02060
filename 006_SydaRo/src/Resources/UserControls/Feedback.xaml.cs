using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydaRo.Utils;
using SydaRo.ViewModel;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// The in-window feedback popup (support assistant 9 and later): a yes/no answer and comments,
    /// sent to the redirector page as the query FeedbackVM builds.
    /// </summary>
    public partial class Feedback : UserControl
    {
        private readonly FeedbackVM _dataContext = new FeedbackVM();

        public Feedback()
        {
            InitializeComponent();
            this.DataContext = _dataContext;
        }

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SydaRo.Resources.Controls.WarrantyWindow.HideOverlay(this);
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(Common.RedirectorURL + "Source=HPSA" + _dataContext.BuildQueryString());
            }
            catch
            {
            }
            SydaRo.Resources.Controls.WarrantyWindow.HideOverlay(this);
        }
    }
}
