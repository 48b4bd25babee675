using System;
using System.Windows.Input;

namespace Tobii.Licensing.UI.ViewModel
{
    #region DelegateCommand

    /// <summary>
    /// Represents a command object used to easily bind a UI-element to a delegate.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="executeAction">The delegate to execute when Execute is called on the Command.</param>
        public DelegateCommand(Action<object> executeAction)
            : base(executeAction)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="executeAction">The delegate to execute when Execute is called on the Command.</param>
        public DelegateCommand(Action executeAction)
            : 
            this(param => executeAction())
        {
        }

        #endregion // Constructors
    }

    #endregion // DelegateCommand

    #region DelegateCommand<T>

    /// <summary>
    /// Represents a command object used to easily bind a UI-element to a delegate.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommand<T, object>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="executeAction">The delegate to execute when Execute is called on the Command.</param>
        public DelegateCommand(Action<T> executeAction)
            : base(executeAction)
        {
        }

        #endregion // Constructors
    }

    #endregion // DelegateCommand<T>

    #region DelegateCommand<T1, T2>

    /// <summary>
    /// Represents a command object used to easily bind a UI-element to a delegate.
    /// </summary>
    public class DelegateCommand<T1, T2> : ICommand
    {
        #region Fields

        /// <summary>
        /// Last result from CanExecute; CanExecuteChanged fires only when it flips.
        /// </summary>
        private bool _canExecute = true;
        private readonly Action<T1> _executeAction;
        private readonly Func<T2, bool> _canExecuteFunction;
        /// <summary>
        /// Shared by every command of the same T2 that has no can-execute function.
        /// </summary>
        private static readonly Func<T2, bool> AlwaysReturnTrueFunction = param => true;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="executeAction">The delegate to execute when Execute is called on the Command.</param>
        public DelegateCommand(Action<T1> executeAction)
        {
            _executeAction = executeAction;
            _canExecuteFunction = AlwaysReturnTrueFunction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="executeAction">The delegate to execute when Execute is called on the Command.</param>
        /// <param name="canExecuteFunction">The function to check when determining if the Command can be executed.</param>
        public DelegateCommand(Action<T1> executeAction, Func<T2, bool> canExecuteFunction)
            :
            this(executeAction)
        {
            // Runs after the chained constructor, replacing its always-true default.
            _canExecuteFunction = canExecuteFunction;
        }

        #endregion // Constructors

        #region ICommand interface

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        public bool CanExecute(object parameter)
        {
            try
            {
                // A null parameter casts fine to a reference type; for a value type T2 it throws
                // NullReferenceException, which is not caught here.
                var typedParameter = (T2)parameter;
                var newCanExecuteState = _canExecuteFunction(typedParameter);

                // CanExecute raises CanExecuteChanged itself when the result changes, so listeners
                // that query again in response will see the same value and not loop.
                if (newCanExecuteState != _canExecute)
                {
                    _canExecute = newCanExecuteState;

                    OnCanExecuteChanged(EventArgs.Empty);
                }

                return _canExecute;
            }
            catch (InvalidCastException iexc)
            {
                // Only a failed cast becomes ArgumentException; exceptions from the delegate
                // itself pass through.
                throw new ArgumentException("Supplied parameter is not of the correct type.", iexc);
            }
        }

        /// <summary>
        /// Raised when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            try
            {
                var typedParameter = (T1)parameter;
                _executeAction(typedParameter);
            }
            catch (InvalidCastException iexc)
            {
                throw new ArgumentException("Supplied parameter is not of the correct type.", iexc);
            }
        }

        #endregion // ICommand interface

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void OnCanExecuteChanged(EventArgs e)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null call.
            EventHandler canExecuteChanged = CanExecuteChanged;
            if (canExecuteChanged != null)
                canExecuteChanged(this, e);
        }
    }

    #endregion // DelegateCommand

}
