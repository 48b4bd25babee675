using System.Collections.Generic;
using System.Windows;

namespace Briteza.Bundle.ViewModels.Navigation
{
    /// <summary>
    /// Holds the wizard's views by name and moves between them.
    /// </summary>
    public interface INavigator
    {
        IState CurrentState { get; set; }

        void AddView(FrameworkElement view, IStateViewModel viewModel);

        void SetTransitionOrder(IEnumerable<string> views);

        IState TransitionForward();

        IState TransitionTo(string name);
    }
}
