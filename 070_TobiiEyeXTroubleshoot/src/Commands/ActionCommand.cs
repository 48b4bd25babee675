/*
 * Adapts an Action<T> to ICommand: CanExecute always returns true, and Execute casts its parameter
 * to T and passes it to the stored delegate.
 */
using System;
using System.Windows.Input;

namespace Tobii.EyeX.Troubleshoot.Commands
{
    public sealed class ActionCommand<T> : ICommand where T : class
    {
        public event EventHandler CanExecuteChanged = (sender, args) => { };

        private readonly Action<T> _action;

        public ActionCommand(Action<T> action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
        
        public void Execute(object parameter)
        {
            // The as-cast turns a parameter of the wrong type into null, so both null and mistyped
            // parameters throw before the delegate runs.
            var arg = parameter as T;
            if (arg == null)
                throw new InvalidOperationException();

            _action(arg);
        }
    }
}
