/*
 * Peripheral guide step between start and plate. Proceed jumps to the plate view and GoBack to the
 * start view, each by view name through TransitionToCommand.
 */
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Peripheral
{
    public class PeripheralGuideCleanScreenViewModel : StateViewModelBase
    {
        public PeripheralGuideCleanScreenViewModel()
        {
            ProceedCommand = new Command(Proceed);
            GoBackCommand = new Command(GoBack);
        }

        private void Proceed(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuidePlateView");
        }

        private void GoBack(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuideStartView");
        }
    }
}
