using System;
using Briteza.Bundle.ViewModels.EventArgs;

namespace Briteza.Bundle.ViewModels.Navigation
{
    /// <summary>
    /// The view model of a wizard view: asks for transitions and is told when its view is entered
    /// and left.
    /// </summary>
    public interface IStateViewModel
    {
        event EventHandler TransitionForwardRequest;

        event EventHandler<TransitionEventArgs> TransitionToRequest;

        void OnEntered();

        void OnExited();
    }
}
