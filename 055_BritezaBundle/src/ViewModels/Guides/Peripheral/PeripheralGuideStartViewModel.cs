/*
 * First peripheral guide step. Proceed jumps by name to the clean-screen view, while Skip raises a
 * plain forward request, leaving the next view to the navigator's transition order.
 */
using System.Windows.Input;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Peripheral
{
    public class PeripheralGuideStartViewModel : StateViewModelBase
    {
        public PeripheralGuideStartViewModel()
        {
            ProceedCommand = new Command(Proceed);
            SkipCommand = new Command(Skip);
        }

        public ICommand SkipCommand { get; }

        private void Proceed(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuideCleanScreenView");
        }

        private void Skip(object parameter)
        {
            TransitionForwardCommand.Execute(parameter);
        }
    }
}
