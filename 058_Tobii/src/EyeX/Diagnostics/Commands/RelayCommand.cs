using System;
using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.Commands
{
    /// <summary>
    /// A simple facilitating class to act as <see cref="ICommand"/> instances.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Delegate to call when the command should be executed.</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Delegate to call when the command should be executed.</param>
        /// <param name="canExecute">Delegate to call when determining if the command can be executed.</param>
        /// <exception cref="ArgumentNullException">If the <paramref name="execute"/> delegate is null.</exception>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Execute calls the delegate with no null check, so a null delegate is rejected here
            // instead.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            // A null predicate is allowed and means the command is always enabled.
            _canExecute = canExecute;
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command. If the command does not require data to be passed, 
        /// this object can be set to null.
        /// </param>
        /// <returns>True if this command can be executed; otherwise, false.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // If no predicate was given, the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to the WPF CommandManager rather than to a field, so CanExecute is
            // re-queried whenever WPF suggests a requery. The command never raises this event
            // itself.
            add { CommandManager.RequerySuggested += value; }
            // Removal must pass the same delegate that was added, or it stays subscribed to the
            // static event.
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command.  
        /// If the command does not require data to be passed, this object can be set to null.
        /// </param>
        public void Execute(object parameter)
        {
            // Any exception thrown by the delegate propagates to the caller.
            _execute(parameter);
        }
    }
}
