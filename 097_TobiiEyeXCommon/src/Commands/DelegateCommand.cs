/*
 * Wraps parameterless actions as a command and ignores any parameter passed through ICommand. When
 * no predicate is given, CanExecute is always true.
 */
namespace Tobii.EyeX.Common.Commands
{
    using System;

    public sealed class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action execute)
            : this(execute, () => true)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : base(o => execute(), o => canExecute())
        {
        }

        public void Execute()
        {
            this.Execute(null);
        }

        public bool CanExecute()
        {
            return this.CanExecute(null);
        }
    }
}
