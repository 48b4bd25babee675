/*
 * Wraps a parameterless action as an ICommand that can always execute. Execute ignores its
 * parameter, and CanExecuteChanged is never raised, so bound controls stay enabled.
 */
using System;
using System.Windows.Input;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _action;

        public DelegateCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _action.Invoke();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
