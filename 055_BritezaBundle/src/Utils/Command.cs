/*
 * Adapts two delegates to WPF's ICommand so view models can bind controls to methods. Execute and
 * CanExecute pass the parameter straight to those delegates.
 */
using System;
using System.Windows.Input;

namespace Briteza.Bundle.Utils
{
    public class Command : ICommand
    {
        private readonly CommandOnCanExecute _canExecute;
        private readonly CommandOnExecute _execute;

        public Command(CommandOnExecute onExecuteMethod) : this(onExecuteMethod, null)
        {
        }

        public Command(CommandOnExecute onExecuteMethod, CommandOnCanExecute onCanExecuteMethod)
        {
            _execute = onExecuteMethod;
            _canExecute = onCanExecuteMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            // Change notification is handed to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate supplied, the command is always enabled.
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }
    }
}
