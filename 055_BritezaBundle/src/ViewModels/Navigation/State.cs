/*
 * Pairs a view with its view model and binds them by setting the view's DataContext. The state is
 * named after the view's runtime type, and the name is recomputed whenever View is set.
 */
using System.Windows;

namespace Briteza.Bundle.ViewModels.Navigation
{
    public class State : IState
    {
        private FrameworkElement _view;

        public State(FrameworkElement view, IStateViewModel viewModel)
        {
            View = view;
            ViewModel = viewModel;

            View.DataContext = ViewModel;
        }

        public string Name { get; private set; }

        public FrameworkElement View
        {
            get => _view;
            set
            {
                _view = value;
                Name = _view?.GetType().Name;
            }
        }

        public IStateViewModel ViewModel { get; }
    }
}
