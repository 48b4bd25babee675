/*
 * Adapts typed actions to the object-based command base by casting the parameter to T.
 */
namespace Tobii.EyeX.Common.Commands
{
    using System;

    public sealed class DelegateCommand<T> : DelegateCommandBase where T : class
    {
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException when a non-null parameter is not a T; null passes
        /// through because T is a reference type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod((T)o), o => canExecuteMethod((T)o))
        {
        }

        public bool CanExecute(T parameter)
        {
            return this.CanExecute((object)parameter);
        }

        public void Execute(T parameter)
        {
            this.Execute((object)parameter);
        }
    }
}
