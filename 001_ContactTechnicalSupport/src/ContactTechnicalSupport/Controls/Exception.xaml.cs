using System.Windows.Controls;

namespace ContactTechnicalSupport.Controls
{
    /// <summary>The Exception page shown over the contact window (its view model is the DataContext).</summary>
    public partial class Exception : UserControl
    {
        public Exception()
        {
            InitializeComponent();
        }
    }
}
