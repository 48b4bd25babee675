/*
 * Peripheral guide step after the clean-screen view. Proceed jumps to the attach device view and
 * GoBack to the clean-screen view, both by view name.
 */
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Peripheral
{
    public class PeripheralGuidePlateViewModel : StateViewModelBase
    {
        public PeripheralGuidePlateViewModel()
        {
            ProceedCommand = new Command(Proceed);
            GoBackCommand = new Command(GoBack);
        }

        private void Proceed(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuideAttachDeviceView");
        }

        private void GoBack(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuideCleanScreenView");
        }
    }
}
