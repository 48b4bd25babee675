/*
 * Base for step view models. Its commands do not navigate themselves; they raise
 * TransitionForwardRequest or TransitionToRequest for whoever subscribes. ProceedCommand defaults
 * to the forward command, and subclasses may replace it or set GoBackCommand, which starts out
 * null.
 */
using System;
using System.Windows.Input;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.EventArgs;

namespace Briteza.Bundle.ViewModels.Navigation
{
    public class StateViewModelBase : ViewModelBase, IStateViewModel
    {
        private bool _isCloseEnabled;

        protected StateViewModelBase()
        {
            TransitionToCommand = new Command(TransitionTo);
            TransitionForwardCommand = new Command(TransitionForward);

            ProceedCommand = TransitionForwardCommand;

            IsCloseEnabled = true;
        }

        public event EventHandler TransitionForwardRequest;
        public event EventHandler<TransitionEventArgs> TransitionToRequest;

        public ICommand TransitionForwardCommand { get; }
        public ICommand TransitionToCommand { get; }

        public ICommand ProceedCommand { get; protected set; }

        public ICommand GoBackCommand { get; protected set; }

        public bool IsCloseEnabled
        {
            get => _isCloseEnabled;
            set
            {
                _isCloseEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Navigator calls these hooks on entering and leaving a state. They are empty here, so an
        /// override need not call base.
        /// </summary>
        public virtual void OnEntered()
        {
        }

        public virtual void OnExited()
        {
        }

        private void TransitionTo(object parameter)
        {
            var nextStateName = parameter?.ToString();
            // A null or blank parameter raises nothing; any other object is turned into a name
            // with ToString.
            if (!string.IsNullOrWhiteSpace(nextStateName))
            {
                TransitionToRequest?.Invoke(this, new TransitionEventArgs(nextStateName));
            }
        }

        private void TransitionForward(object parameter)
        {
            TransitionForwardRequest?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
