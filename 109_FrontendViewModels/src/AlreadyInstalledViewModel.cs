/*
 * Supplies the heading, body and close-button text for an already-installed notice, and turns the
 * close button into a Quit page change published on the UI thread. Each text property builds a
 * fresh TextHelper when it is read.
 */
using System.ComponentModel;
using Caliburn.Micro;
using Frontend.Domain.Messages;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class AlreadyInstalledViewModel : INotifyPropertyChanged
    {
        private readonly IEventAggregator _events;

        public AlreadyInstalledViewModel(IEventAggregator events)
        {
            _events = events;
        }

        public void CloseButton()
        {
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.Quit));
        }

        public string PrimaryHeading => new TextHelper().GetAlreadyInstalledPrimaryHeading();
        public string BodyText => new TextHelper().GetAlreadyInstalledBodyText();
        public string CloseButtonText => new TextHelper().GetAlreadyInstalledCloseButton();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
