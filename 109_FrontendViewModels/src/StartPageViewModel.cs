/*
 * Backs a start page that shows a spinner until NextButtonIsVisible becomes true, when the next
 * button appears instead. SpinnerIsVisible is computed as the negation of that flag, so the setter
 * notifies both. Pressing the button publishes a NotInstalled page change. The view model also
 * subscribes itself to the event aggregator at construction.
 */
using Caliburn.Micro;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class StartPageViewModel : PropertyChangedBase
    {
        private readonly IEventAggregator _events;
        private readonly IBurnOrchestrator _orchestrator;

        private bool _NextButtonIsVisible;
        public bool NextButtonIsVisible
        {
            get { return _NextButtonIsVisible; }
            set
            {
                if (_NextButtonIsVisible == value) return;
                _NextButtonIsVisible = value;
                // SpinnerIsVisible has no setter of its own, so its change must be announced from
                // here for bindings to update.
                NotifyOfPropertyChange(() => SpinnerIsVisible);
                NotifyOfPropertyChange(() => NextButtonIsVisible);
            }
        }

        private string _HeaderText;
        public string HeaderText
        {
            get { return _HeaderText; }
            private set
            {
                if (string.Equals(_HeaderText, value)) return;
                _HeaderText = value;
                NotifyOfPropertyChange(() => HeaderText);
            }
        }

        private string _ActionText;
        public string ActionText
        {
            get { return _ActionText; }
            private set
            {
                if (string.Equals(_ActionText, value)) return;
                _ActionText = value;
                NotifyOfPropertyChange(() => ActionText);
            }
        }

        public bool SpinnerIsVisible
        {
            get { return !NextButtonIsVisible; }
        }

        public StartPageViewModel(IEventAggregator events, IBurnOrchestrator orchestrator)
        {
            _events = events;
            _events.Subscribe(this);
            _orchestrator = orchestrator;
            // Starting false keeps the button hidden and the spinner shown; since the field
            // already defaults to false, the setter returns early and raises no notification.
            NextButtonIsVisible = false;
        }

        public void NextButton()
        {
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.NotInstalled));
        }

        public string StartButtonText => new TextHelper().GetStartStartButtonText();
    }
}
