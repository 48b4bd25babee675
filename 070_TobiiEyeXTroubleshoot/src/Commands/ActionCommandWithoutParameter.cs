using System;
using System.Windows.Input;

namespace Tobii.EyeX.Troubleshoot.Commands
{
    /// <summary>
    /// Always executable; runs the action, ignoring the command parameter.
    /// </summary>
    public sealed class ActionCommand : ICommand
    {
        public event EventHandler CanExecuteChanged = (sender, args) => { };

        private readonly Action _action;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
