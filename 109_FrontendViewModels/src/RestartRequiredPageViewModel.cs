/*
 * Shows the restart-required page once work ends. The constructor clears the working state and
 * sets the button label, caption and message from a TextHelper keyed by the burn orchestrator's
 * current guide action. It then has the EULA registrator handle its postponed acceptance flag. The
 * end button publishes a Quit page change.
 */
using Caliburn.Micro;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class RestartRequiredPageViewModel : PropertyChangedBase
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
        /// _endInstallationActionValue is the storage; the private _endInstallationAction property
        /// wraps it with an equality check, and the public EndInstallationAction reads and writes
        /// through that wrapper.
        /// </summary>
        private string _endInstallationActionValue;
        private string _endInstallationAction
        {
            get { return _endInstallationActionValue; }
            set
            {
                // Equal strings, including two nulls, return early so no change notification is
                // raised.
                if (string.Equals(_endInstallationActionValue, value)) return;
                _endInstallationActionValue = value;
                NotifyOfPropertyChange(() => EndInstallationAction);
                NotifyOfPropertyChange(() => _endInstallationAction);
            }
        }

        public RestartRequiredPageViewModel(IEventAggregator events, IBurnOrchestrator burnOrchestrator, IEulaRegistrator eulaRegistrator)
        {
            _events = events;
            _orchestrator = burnOrchestrator;
            _events.PublishOnUIThread(new WorkingStatusMessage(false));
            EndInstallationAction = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetSuccessEndInstallationButtonText();
            Caption = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetRestartRequiredHeader();
            Message = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetRestartRequiredMessageText();

            // Called last, so the postponed EULA flag is handled whenever this page is
            // constructed, independent of any button press.
            eulaRegistrator.HandlePostponedEulaAcceptedFlag();
        }

        public string EndInstallationAction
        {
            get { return this._endInstallationAction; }
            set
            {
                // Every set raises a notification for EndInstallationAction, even when the value
                // is unchanged, because the last call sits outside the if.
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
