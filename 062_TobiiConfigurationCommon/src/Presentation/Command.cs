using System;
using System.Windows.Input;

namespace Tobii.Configuration.Common.Presentation
{
    /// <summary>
    /// A command that runs the given delegates; CanExecuteChanged follows the command manager's
    /// requery.
    /// </summary>
    public class Command : ICommand
    {
        private readonly CommandOnExecute _execute;
        private readonly CommandOnCanExecute _canExecute;

        public Command(CommandOnExecute execute, CommandOnCanExecute canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
