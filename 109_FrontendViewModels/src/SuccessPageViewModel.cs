/*
 * Backs the success page. Construction clears the working state and fills the end button label,
 * caption and message from a TextHelper keyed by the burn orchestrator's current guide action. It
 * also handles the EULA registrator's postponed acceptance flag. The end button's transition
 * depends on that guide action: MarkCompleted for DoNothing or Update, and Quit for anything else.
 */
using System;
using Caliburn.Micro;
using Frontend.Domain;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class SuccessPageViewModel : PropertyChangedBase
    {
        private readonly IEventAggregator _events;
        private readonly IBurnOrchestrator _orchestrator;        

        private string _SuccessCaption;
        public string SuccessCaption
        {
            get { return _SuccessCaption; }
            private set
            {
                if (string.Equals(_SuccessCaption, value)) return;
                _SuccessCaption = value;
                NotifyOfPropertyChange(() => SuccessCaption);
            }
        }

        private string _SuccessMessage;
        public string SuccessMessage
        {
            get { return _SuccessMessage; }
            private set
            {
                if (string.Equals(_SuccessMessage, value)) return;
                _SuccessMessage = value;
                NotifyOfPropertyChange(() => SuccessMessage);
            }
        }

        /// <summary>
        /// Storage behind the private _endInstallationAction wrapper; the public
        /// EndInstallationAction goes through that wrapper for both reads and writes.
        /// </summary>
        private string _endInstallationActionValue;
        private string _endInstallationAction
        {
            get { return _endInstallationActionValue; }
            set
            {
                // Equal values, nulls included, stop here without raising change events.
                if (string.Equals(_endInstallationActionValue, value)) return;
                _endInstallationActionValue = value;
                NotifyOfPropertyChange(() => EndInstallationAction);
                NotifyOfPropertyChange(() => _endInstallationAction);
            }
        }

        public SuccessPageViewModel(IEventAggregator events, IBurnOrchestrator burnOrchestrator, IEulaRegistrator eulaRegistrator)
        {
            _events = events;
            _orchestrator = burnOrchestrator;
            _events.PublishOnUIThread(new WorkingStatusMessage(false));
            EndInstallationAction = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetSuccessEndInstallationButtonText();
            SuccessCaption = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetSuccessHeader();
            SuccessMessage = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetSuccessMessageText();

            // Runs during construction, so reaching this page is enough to process the postponed
            // flag.
            eulaRegistrator.HandlePostponedEulaAcceptedFlag();
        }

        public string EndInstallationAction
        {
            get { return this._endInstallationAction; }
            set
            {
                // Whatever the comparison result, the trailing notification runs, so each
                // assignment announces EndInstallationAction at least once.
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
            // The guide action is read again on click rather than cached from construction; for
            // example, Update yields MarkCompleted while Install yields Quit.
            StateTransition transitionArg = _orchestrator.CurrentInstallerGuideAction == InstallerGuideActions.DoNothing ||
                                            _orchestrator.CurrentInstallerGuideAction ==
                                            InstallerGuideActions.Update
                ? StateTransition.MarkCompleted
                : StateTransition.Quit;

            _events.PublishOnUIThread(new ChangePageMessage(transitionArg));
        }
    }
}
