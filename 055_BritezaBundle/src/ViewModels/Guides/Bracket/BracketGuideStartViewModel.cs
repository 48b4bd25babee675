/*
 * First bracket guide step. Proceed jumps by name to the attach devices view. Skip passes its
 * parameter to TransitionForwardCommand, which raises a forward request instead, leaving the next
 * view to the navigator's transition order.
 */
using System.Windows.Input;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Guides.Bracket
{
    public class BracketGuideStartViewModel : StateViewModelBase
    {
        public BracketGuideStartViewModel()
        {
            ProceedCommand = new Command(Proceed);
            SkipCommand = new Command(Skip);
        }

        public ICommand SkipCommand { get; }

        private void Proceed(object parameter)
        {
            TransitionToCommand.Execute("BracketGuideAttachDevicesView");
        }

        private void Skip(object parameter)
        {
            TransitionForwardCommand.Execute(parameter);
        }
    }
}
