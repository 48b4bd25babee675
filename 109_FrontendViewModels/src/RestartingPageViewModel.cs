/*
 * Backs the page shown while the machine restarts. Construction clears the working indicator and
 * loads the end button label, caption and message chosen by the burn orchestrator's current
 * installer guide action. It then lets the EULA registrator process a postponed acceptance flag.
 * Pressing the end button publishes Quit.
 */
using Caliburn.Micro;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class RestartingPageViewModel : PropertyChangedBase
    {
        private readonly IEventAggregator _events;
        private readonly IBurnOrchestrator _orchestrator;        

        private string _Caption;
        public string Caption
        {
            get { return _Caption; }
            private set
            {
                if (string.Equals(_Caption, value)) return;
                _Caption = value;
                NotifyOfPropertyChange(() => Caption);
            }
        }

        private string _Message;
        public string Message
        {
            get { return _Message; }
            private set
            {
                if (string.Equals(_Message, value)) return;
                _Message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        /// <summary>
        /// Backing field for the private _endInstallationAction wrapper, through which the public
        /// EndInstallationAction reads and writes.
        /// </summary>
        private string _endInstallationActionValue;
        private string _endInstallationAction
        {
            get { return _endInstallationActionValue; }
            set
            {
                // Unchanged values stop here; a real change notifies both EndInstallationAction
                // and the wrapper's own name.
                if (string.Equals(_endInstallationActionValue, value)) return;
                _endInstallationActionValue = value;
                NotifyOfPropertyChange(() => EndInstallationAction);
                NotifyOfPropertyChange(() => _endInstallationAction);
            }
        }

        public RestartingPageViewModel(IEventAggregator events, IBurnOrchestrator burnOrchestrator, IEulaRegistrator eulaRegistrator)
        {
            _events = events;
            _orchestrator = burnOrchestrator;
            _events.PublishOnUIThread(new WorkingStatusMessage(false));
            // Each text gets its own TextHelper built from the guide action as read at that
            // moment; Caption and Message have private setters used only here, so they keep these
            // values for the page's lifetime.
            EndInstallationAction = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetSuccessEndInstallationButtonText();
            Caption = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetRestartingHeader();
            Message = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetRestartingMessageText();

            // The postponed EULA flag is handled at construction, before anything on this page is
            // pressed.
            eulaRegistrator.HandlePostponedEulaAcceptedFlag();
        }

        public string EndInstallationAction
        {
            get { return _endInstallationAction; }
            set
            {
                // The notification after the if fires on every assignment, so bindings refresh
                // even when the same label is set again.
                if (value != _endInstallationAction)
                {
                    _endInstallationAction = value;
                    this.NotifyOfPropertyChange(() => this.EndInstallationAction);
                }
                NotifyOfPropertyChange(() => EndInstallationAction);
            }
        }

        public void EndInstallationButton()
        {
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.Quit));
        }
    }
}
