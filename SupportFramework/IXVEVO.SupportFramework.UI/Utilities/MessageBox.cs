using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Utilities
{
    /// <summary>
    /// The framework's message box: the buttons carry the caller's texts (an empty text keeps the
    /// standard one), and the button pressed calls its callback (closing the box counts as Cancel,
    /// else No, else OK).
    /// </summary>
    public static class MessageBox
    {
        public static void Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image,
            Action<object> okAction, Action<object> yesAction, Action<object> noAction, Action<object> cancelAction,
            string okText, string yesText, string noText, string cancelText)
        {
            var choices = new[]
            {
                Tuple.Create(MessageBoxResult.OK, okText, "OK", okAction),
                Tuple.Create(MessageBoxResult.Yes, yesText, "Yes", yesAction),
                Tuple.Create(MessageBoxResult.No, noText, "No", noAction),
                Tuple.Create(MessageBoxResult.Cancel, cancelText, "Cancel", cancelAction)
            }.Where(c => Shows(buttons, c.Item1)).ToList();

            MessageBoxResult result = choices.Last().Item1;
            var window = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var choice in choices)
            {
                var button = new Button { Content = string.IsNullOrEmpty(choice.Item2) ? choice.Item3 : choice.Item2, Margin = new Thickness(4), MinWidth = 80 };
                button.Click += (s, e) => { result = choice.Item1; window.Close(); };
                row.Children.Add(button);
            }
            var body = new StackPanel { Margin = new Thickness(12) };
            body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            body.Children.Add(row);
            window.Content = body;
            window.ShowDialog();

            Action<object> action = choices.First(c => c.Item1 == result).Item4;
            if (action != null)
                action(result);
        }

        static bool Shows(MessageBoxButton buttons, MessageBoxResult button)
        {
            switch (button)
            {
                case MessageBoxResult.OK: return buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel;
                case MessageBoxResult.Cancel: return buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel;
                default: return buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel;
            }
        }
    }
}
