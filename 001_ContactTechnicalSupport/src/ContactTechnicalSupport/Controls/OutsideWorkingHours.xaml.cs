using System.Windows.Controls;

namespace ContactTechnicalSupport.Controls
{
    /// <summary>The OutsideWorkingHours page shown over the contact window (its view model is the DataContext).</summary>
    public partial class OutsideWorkingHours : UserControl
    {
        public OutsideWorkingHours()
        {
            InitializeComponent();
        }
    }
}
