using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SydaRo.ViewModel
{
    /// <summary>
    /// ViewModel base class with property change support
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Property change event listeners
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set new value to field if its value changed and notify property change
        /// </summary>
        /// <typeparam name="T">type of field value</typeparam>
        /// <param name="field">a ref to field value</param>
        /// <param name="value">new value of field</param>
        /// <param name="propertyName">name of property</param>
        /// <returns>true if value changed and notification is done, otherwise false</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles null on either side, so setting null over null raises no
            // event.
            if (object.Equals(field, value)) return false;
            field = value;
            // The field is assigned before the event so listeners read the new value.
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// raise a PropertyChanged event, notify all listeners a property changed
        /// </summary>
        /// <param name="propertyName">name of property</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
