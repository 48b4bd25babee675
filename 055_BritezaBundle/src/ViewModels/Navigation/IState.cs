using System.Windows;

namespace Briteza.Bundle.ViewModels.Navigation
{
    /// <summary>
    /// A view with its view model, named after the view's type.
    /// </summary>
    public interface IState
    {
        string Name { get; }

        FrameworkElement View { get; }

        IStateViewModel ViewModel { get; }
    }
}
