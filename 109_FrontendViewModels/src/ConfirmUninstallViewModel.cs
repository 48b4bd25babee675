/*
 * Presents the uninstall confirmation text and maps its two buttons onto page-flow messages:
 * cancel publishes a Quit transition and uninstall publishes Next. Each text property builds a
 * fresh TextHelper when it is read.
 */
using System.ComponentModel;
using Caliburn.Micro;
using Frontend.Domain.Messages;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class ConfirmUninstallViewModel : INotifyPropertyChanged
    {
        private readonly IEventAggregator _events;

        public ConfirmUninstallViewModel(IEventAggregator events)
        {
            _events = events;
        }

        public void CancelButton()
        {
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.Quit));
        }

        public void UninstallButton()
        {
            // Confirming only advances the flow with Next; no uninstall work happens in this
            // class.
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.Next));
        }

        public string PrimaryHeading => new TextHelper().GetConfirmUninstallPrimaryHeading();
        public string BodyText => new TextHelper().GetConfirmUninstallBodyText();
        public string CancelButtonText => new TextHelper().GetConfirmUninstallCancelButton();
        public string UninstallButtonText => new TextHelper().GetConfirmUninstallUninstallButton();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
