/*
 * A TextBlock whose inline content comes from a List<Inline> bound through InlineList. Each new
 * list clears the existing inlines and adds the list's items in order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for TextControl.xaml
    /// </summary>
    public partial class TextControl : TextBlock
    {
        public TextControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as attached, but only TextControl instances react. On other elements the
        /// callback ignores the value.
        /// </summary>
        public static readonly DependencyProperty InlineListProperty =
            DependencyProperty.RegisterAttached("InlineList", typeof(List<Inline>), typeof(TextControl),
                                 new PropertyMetadata(null, new PropertyChangedCallback(OnInlineListPropertyChanged)));

        /// <summary>
        /// Runs only when a different list object is assigned. Adding to or removing from the same
        /// list does not refresh the text. A null list leaves the control empty, and any exception
        /// while adding is swallowed, which can leave part of the list shown.
        /// </summary>
        private static void OnInlineListPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextControl textControl = obj as TextControl;
            if (textControl != null)
            {
                try
                {
                    textControl.Inlines.Clear();
                    List<Inline> value = e.NewValue as List<Inline>;
                    if (value != null)
                    {
                        foreach (Inline item in value)
                        {
                            textControl.Inlines.Add(item);
                        }
                    }
                }
                catch
                { }
            }
        }

        public List<Inline> InlineList
        {
            get { return (List<Inline>)GetValue(InlineListProperty); }
            set { SetValue(InlineListProperty, value); }
        }
    }
}
