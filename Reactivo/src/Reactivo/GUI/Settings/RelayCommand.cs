/*
 * Adapts an execute delegate and an optional can-execute predicate to WPF's ICommand.
 */
using System;
using System.Windows.Input;

namespace Reactivo.GUI.Settings
{
    class RelayCommand : ICommand
    {
        Action<object> execute;
        Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers. The class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command can always run.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
