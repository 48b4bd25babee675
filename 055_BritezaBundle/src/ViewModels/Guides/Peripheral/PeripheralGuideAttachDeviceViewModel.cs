/*
 * Peripheral guide step in which only GoBack is replaced, jumping to the plate view; Proceed keeps
 * the base forward request.
 */
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Peripheral
{
    public class PeripheralGuideAttachDeviceViewModel : StateViewModelBase
    {
        public PeripheralGuideAttachDeviceViewModel()
        {
            GoBackCommand = new Command(GoBack);
        }

        private void GoBack(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuidePlateView");
        }
    }
}
