/*
 * Troubleshooting step reached from verification. BackCommand jumps by name to the eye tracker
 * verification view, and LoginCommand passes WebsiteLink to Process.Start. Proceed and GoBack keep
 * the base defaults, so GoBack stays null.
 */
using System.Diagnostics;
using System.Windows.Input;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Troubleshooting
{
    public class EyeTrackerTroubleshootingViewModel : StateViewModelBase
    {
        public string WebsiteLink { get; } = "https://www.vendor.example";

        public EyeTrackerTroubleshootingViewModel()
        {
            BackCommand = new Command(Back);
            LoginCommand = new Command(Login);
        }

        public ICommand BackCommand { get; }
        public ICommand LoginCommand { get; }

        private void Back(object parameter)
        {
            TransitionToCommand.Execute("EyeTrackerVerificationView");
        }

        private void Login(object parameter)
        {
            Process.Start(WebsiteLink);
        }
    }
}
