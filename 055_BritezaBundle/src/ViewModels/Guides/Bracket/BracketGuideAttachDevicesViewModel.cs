/*
 * Guide step whose Proceed jumps by name to the eye tracker verification view and whose GoBack
 * returns to the bracket guide start. Both are named jumps through TransitionToCommand rather than
 * forward steps.
 */
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Bracket
{
    public class BracketGuideAttachDevicesViewModel : StateViewModelBase
    {
        public BracketGuideAttachDevicesViewModel()
        {
            ProceedCommand = new Command(Proceed);
            GoBackCommand = new Command(GoBack);
        }

        private void Proceed(object parameter)
        {
            TransitionToCommand.Execute("EyeTrackerVerificationView");
        }

        private void GoBack(object parameter)
        {
            TransitionToCommand.Execute("BracketGuideStartView");
        }
    }
}
