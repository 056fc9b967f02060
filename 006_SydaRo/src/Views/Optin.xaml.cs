using System.Windows;
using System.Windows.Input;

namespace SydaRo.Views
{
    /// <summary>
    /// The opt-in dialog, shown modally before the first entitlement query: "always use" stores the
    /// opt-in, "don't send data" postpones the campaign. userCosing is true only when the user left
    /// through the continue button; any other close counts as closing the dialog.
    /// </summary>
    public partial class Optin : Window
    {
        public bool userCosing;

        public Optin()
        {
            InitializeComponent();
        }

        private void Optin_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement f in WarrantyWindowInstance.MoveableElements)
            {
                f.MouseLeftButtonDown += (s, args) => DragMove();
            }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            userCosing = true;
            this.Close();
        }

        private void questionAlwaysUse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dontSendInfoPopup.Visibility = Visibility.Collapsed;
            alwaysUseInfoPopup.Visibility = Visibility.Visible;
            WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
        }

        private void questionDontSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            alwaysUseInfoPopup.Visibility = Visibility.Collapsed;
            dontSendInfoPopup.Visibility = Visibility.Visible;
            WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
        }
    }
}
