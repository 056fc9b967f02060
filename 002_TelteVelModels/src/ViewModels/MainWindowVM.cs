using System.ComponentModel;
using System.Windows.Controls;

namespace TelteVel.ViewModels
{
    /// <summary>The main window's state: the page it shows and the context of the user's feedback.</summary>
    class MainWindowVM : INotifyPropertyChanged
    {
        private UserControl _currentPage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The page the user is on when giving feedback (1: the test page).</summary>
        public int FeedbackContext { get; set; }

        public UserControl CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentPage"));
            }
        }
    }
}
