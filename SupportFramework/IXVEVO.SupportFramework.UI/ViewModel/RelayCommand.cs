using System;
using System.Windows.Input;

namespace IXVEVO.SupportFramework.UI.ViewModel
{
    /// <summary>A command that runs the given action with the command parameter; it can always execute.</summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
