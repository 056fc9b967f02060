using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using SydaRo.Resources.UserControls;

namespace SydaRo.Resources.Controls
{
    /// <summary>
    /// The frame of the checker's borderless windows: a title bar with the window's text and the X
    /// button, a silver box behind the offer, and the dark overlay under the help and offer popups.
    /// Popups are shown together with the overlay; collapsing the overlay hides whichever is open.
    /// </summary>
    public class WarrantyWindow : ContentControl
    {
        /// <summary>
        /// The screen a status or opt-in window shows. The order matters: the waiting states come
        /// before ErrorMessage and the warranty states after it (callers compare with &lt; and &gt;=);
        /// Unknown is the wait for the internet.
        /// </summary>
        public enum StatusType
        {
            None = -4,
            NotYetInitialized = -3,
            WaitLoading = -2,
            WaitInternet = -1,
            Unknown = WaitInternet,
            ErrorMessage = 0,
            InWarranty = 1,
            InWarrantyStatusOnly = 2,
            PostWarranty = 3,
            PostWarrantyStatusOnly = 4,
            OOWStatusOnly = 5,
            OutOfWarranty = 6,
            SecondCP = 7,
            SecondCPStatusOnly = 8,
            BatteryWarrantyValid = 9
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WarrantyWindow));
        public static readonly DependencyProperty XButtonVisibilityProperty = DependencyProperty.Register("XButtonVisibility", typeof(Visibility), typeof(WarrantyWindow));
        public static readonly DependencyProperty XButtonToolTipProperty = DependencyProperty.Register("XButtonToolTip", typeof(string), typeof(WarrantyWindow));
        public static readonly DependencyProperty ShowSilverBoxProperty = DependencyProperty.Register("ShowSilverBox", typeof(Visibility), typeof(WarrantyWindow), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty OverlayVisibilityProperty = DependencyProperty.Register("OverlayVisibility", typeof(Visibility), typeof(WarrantyWindow),
            new PropertyMetadata(Visibility.Collapsed, OverlayVisibilityChanged));

        // Title bar (title, X button), silver box, overlay, then the content.
        const string TemplateXaml = @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" TargetType=""ContentControl"">
            <Grid>
                <Grid.RowDefinitions>
                    <RowDefinition Height=""Auto""/>
                    <RowDefinition Height=""*""/>
                </Grid.RowDefinitions>
                <Grid x:Name=""grdTitleBar"" Grid.Row=""0"" Background=""White"">
                    <TextBlock x:Name=""txtTitle"" Margin=""8,4"" FontWeight=""Bold""
                               Text=""{Binding Text, RelativeSource={RelativeSource TemplatedParent}}""/>
                    <TextBlock x:Name=""btnExit"" HorizontalAlignment=""Right"" Margin=""8,4"" Text=""X"" Cursor=""Hand""
                               Visibility=""{Binding XButtonVisibility, RelativeSource={RelativeSource TemplatedParent}}""
                               ToolTip=""{Binding XButtonToolTip, RelativeSource={RelativeSource TemplatedParent}}""/>
                </Grid>
                <Border x:Name=""brdSilverBox"" Grid.Row=""1"" Background=""Silver""
                        Visibility=""{Binding ShowSilverBox, RelativeSource={RelativeSource TemplatedParent}}""/>
                <Rectangle x:Name=""rectOverlay"" Grid.Row=""0"" Grid.RowSpan=""2"" Fill=""#80000000""
                           Visibility=""{Binding OverlayVisibility, RelativeSource={RelativeSource TemplatedParent}}""/>
                <ContentPresenter Grid.Row=""1""/>
            </Grid>
        </ControlTemplate>";

        public WarrantyWindow()
        {
            Template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
        }

        /// <summary>The title shown in the title bar.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Visibility XButtonVisibility
        {
            get { return (Visibility)GetValue(XButtonVisibilityProperty); }
            set { SetValue(XButtonVisibilityProperty, value); }
        }

        public bool ShowXButton
        {
            get { return XButtonVisibility == Visibility.Visible; }
            set { XButtonVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string XButtonToolTip
        {
            get { return (string)GetValue(XButtonToolTipProperty); }
            set { SetValue(XButtonToolTipProperty, value); }
        }

        public Visibility ShowSilverBox
        {
            get { return (Visibility)GetValue(ShowSilverBoxProperty); }
            set { SetValue(ShowSilverBoxProperty, value); }
        }

        public Visibility OverlayVisibility
        {
            get { return (Visibility)GetValue(OverlayVisibilityProperty); }
            set { SetValue(OverlayVisibilityProperty, value); }
        }

        /// <summary>The X button of the title bar; the window hooks its own close handler to it.</summary>
        public FrameworkElement ExitButton
        {
            get { ApplyTemplate(); return (FrameworkElement)Template.FindName("btnExit", this); }
        }

        /// <summary>The title bar parts that drag the window.</summary>
        public IEnumerable MoveableElements
        {
            get
            {
                ApplyTemplate();
                yield return (FrameworkElement)Template.FindName("grdTitleBar", this);
                yield return (FrameworkElement)Template.FindName("txtTitle", this);
            }
        }

        /// <summary>Escape closes an open popup.</summary>
        public void WarrantyWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                OverlayVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>Closes the popup that holds this element: collapses the overlay of the frame around it.</summary>
        public static void HideOverlay(FrameworkElement popup)
        {
            DependencyObject parent = popup;
            while (parent != null && !(parent is WarrantyWindow))
            {
                parent = LogicalTreeHelper.GetParent(parent) ?? VisualTreeHelper.GetParent(parent);
            }
            if (parent != null)
            {
                ((WarrantyWindow)parent).OverlayVisibility = Visibility.Collapsed;
            }
            else
            {
                popup.Visibility = Visibility.Collapsed;
            }
        }

        private static void OverlayVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WarrantyWindow frame = (WarrantyWindow)d;
            if ((Visibility)e.NewValue != Visibility.Visible && frame.Content is Panel)
            {
                foreach (UIElement child in ((Panel)frame.Content).Children)
                {
                    if (child is AdditionalInfoPopup || child is OfferDetails || child is Feedback || child is AlwaysUseHelp || child is DontSendHelp)
                    {
                        child.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
