/*
 * Verification step whose only own command, NotWorkingCommand, jumps to the troubleshooting view.
 * Proceed keeps the base forward request and GoBack stays unset.
 */
using System.Windows.Input;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Verification
{
    public class EyeTrackerVerificationViewModel : StateViewModelBase
    {
        public EyeTrackerVerificationViewModel()
        {
            NotWorkingCommand = new Command(NotWorking);
        }
        public ICommand NotWorkingCommand { get; }

        private void NotWorking(object parameter)
        {
            TransitionToCommand.Execute("EyeTrackerTroubleshootingView");
        }
    }
}
