namespace Tobii.EyeX.Common.Commands
{
    using System;
    using System.Windows.Input;

    /// <summary>
    ///     Implements a command using delegate.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        /// <summary>
        ///     The method that defines whether this command can be invoked in its current state.
        /// </summary>
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        ///     The method to run when this command is invoked.
        /// </summary>
        private readonly Action<object> _execute;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DelegateCommandBase" /> class.
        /// </summary>
        /// <param name="execute">The method to run when this command is invoked.</param>
        /// <param name="canExecute">The method that defines whether this command can be invoked in its current state.</param>
        protected DelegateCommandBase(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        ///     Occurs when [can execute changed].
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        ///     Raises the can command execute changed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // CanExecuteChanged is never raised automatically; callers must call
            // RaiseCanExecuteChanged when the predicate's inputs change. The null check keeps the
            // raise safe when nobody has subscribed.
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Invoke the command execution delegate with the specified parameter.
        /// </summary>
        /// <param name="parameter">The event parameter.</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        ///     Invoke the command can execute delegate with the specified parameter to determine if this command can be invoked.
        /// </summary>
        /// <param name="parameter">The event parameter.</param>
        /// <returns>
        ///     A <see cref="System.Boolean" /> value indicating if this command can be invoked given the specified parameter.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }
    }
}
