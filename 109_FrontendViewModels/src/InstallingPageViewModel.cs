/*
 * Runs the installing page: activation starts a Burn run, and event-aggregator messages then drive
 * the page until the run finishes. On start it publishes WorkingStatusMessage(true), which the
 * shell uses to disable its close command. It then shows the preparing header and publishes a
 * BurnStartMessage. A PlanCompletedMessage only raises a pending flag, so the header switches to
 * the in-progress text on the next progress message. BurnDoneMessage hides the progress and asks
 * the shell for a page transition chosen from the result and restart state.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Frontend.Diagnostics;
using Frontend.Domain;
using Frontend.Domain.Messages;
using Frontend.Extensions;
using Frontend.Services;
using Frontend.VisualFlow;
using Frontend.ViewModels.Helpers;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend.ViewModels
{
    /// <summary>
    /// Receives Burn progress, plan and completion messages only while subscribed, which is from
    /// construction until the first deactivation.
    /// </summary>
    public class InstallingPageViewModel : Screen, IHandle<BurnProgressMessage>, IHandle<PlanCompletedMessage>, IHandle<BurnDoneMessage>
    {
        private readonly IEventAggregator _events;
        private readonly IBurnOrchestrator _orchestrator;
        private readonly ILogger _logger;
        private int progressPercentage;
        private string installationPhaseName;
        private string progressMessage;
        private bool installationProgressIsVisible;
        /// <summary>
        /// Starts true so the bar animates without a value until real progress arrives; nothing in
        /// this class sets it back to true.
        /// </summary>
        private bool isProgressIndeterminate = true;
        /// <summary>
        /// Set by PlanCompletedMessage and consumed by the next BurnProgressMessage, which delays
        /// the header change until progress is actually reported.
        /// </summary>
        private bool _installationPhaseNameChangePending;

        public int ProgressPercentage
        {
            get { return progressPercentage; }
            set
            {
                // The equality guard raises a change notification only when the value really
                // changes, so repeated identical progress reports cause no UI updates.
                if (progressPercentage == value) { return; }

                progressPercentage = value;
                NotifyOfPropertyChange("ProgressPercentage");
            }
        }

        public string InstallationPhaseName
        {
            get { return installationPhaseName; }
            set
            {
                // Ordinal comparison is null-safe, so assigning null over null raises no
                // notification.
                if (string.Equals(installationPhaseName, value, StringComparison.Ordinal)) { return; }
                installationPhaseName = value;
                NotifyOfPropertyChange("InstallationPhaseName");
            }
        }

        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                if (string.Equals(progressMessage, value, StringComparison.Ordinal)) { return; }
                progressMessage = value;
                NotifyOfPropertyChange("ProgressMessage");
            }
        }

        /// <summary>
        ///   If true, then the installation progress in the view is visible to the user.
        /// </summary>
        public bool InstallationProgressIsVisible
        {
            get { return installationProgressIsVisible; }
            set
            {
                if (installationProgressIsVisible == value) { return; }

                installationProgressIsVisible = value;
                NotifyOfPropertyChange("InstallationProgressIsVisible");
            }
        }

        public bool IsProgressIndeterminate
        {
            get { return isProgressIndeterminate; }
            set
            {
                if (isProgressIndeterminate == value) { return; }

                isProgressIndeterminate = value;
                NotifyOfPropertyChange("IsProgressIndeterminate");
            }
        } 

        public InstallingPageViewModel(IEventAggregator events, IBurnOrchestrator burnOrchestrator, ILogger logger)
        {
            _events = events;
            _orchestrator = burnOrchestrator;
            _logger = logger;
            // Subscribing here rather than in OnActivate means the handlers below are registered
            // once per instance.
            _events.Subscribe(this);

            Deactivated += (s1, e1) => 
            {
                _events.Unsubscribe(this);
            };
        }

        public void StartInstallation()
        {
            _events.PublishOnUIThread(new WorkingStatusMessage(true));

            //----------------------------------
            // Do any additional preparation and start the installation
            //----------------------------------            
            InstallationProgressIsVisible = true;
            InstallationPhaseName = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetPreparingHeader();
            // Clears any earlier pending flag, so the in-progress header only follows a plan
            // completion that arrives after this start.
            _installationPhaseNameChangePending = false;

            // An update run is launched with the Install launch action, while every other run maps
            // the current guide action to its own launch action.
            if (_orchestrator.IsUpdate)
            {
                _events.PublishOnUIThread(new BurnStartMessage(InstallerGuideActions.Install.ToLaunchAction()));
            }
            else
            {
                _events.PublishOnUIThread(new BurnStartMessage(_orchestrator.CurrentInstallerGuideAction.ToLaunchAction()));
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Each activation starts a run, so showing this page is what begins the Burn
            // operation.
            StartInstallation();
        }

        #region IHandle<BurnProgressMessage> Members

        public void Handle(BurnProgressMessage message)
        {
            ProgressPercentage = message.Progress;

            //switch over to a locked progress bar once we actually send progress
            if (ProgressPercentage > 0)
            {
                IsProgressIndeterminate = false;
            }

            // If a rollback process, do something different
            if (message.IsRollback)
            {
                ProgressMessage = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetRollbackStatusText(ProgressPercentage);
            }
            else
            {
                ProgressMessage = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetProgressStatusText(ProgressPercentage);    
            }

            // Example order: Start shows the preparing header, PlanCompleted sets the flag, then
            // the first progress report shows the in-progress header and clears the flag.
            if (_installationPhaseNameChangePending)
            {
                InstallationPhaseName = new TextHelper(_orchestrator.CurrentInstallerGuideAction).GetInProgressHeader();
                _installationPhaseNameChangePending = false;
            }
        }

        #endregion

        #region IHandle<BurnDoneMessage> Members

        public void Handle(BurnDoneMessage message)
        {
            ProgressMessage = string.Empty;
            InstallationProgressIsVisible = false;
            
            _logger.Information(string.Format("Installing page receives {0}: Result={1}, Status={2}, Restart={3}, Message={4}",
                "BurnDoneMessage", message.Result, message.Status, message.Restart, message.ErrorMessage));

            // Both Ok and None count as success. Ok with RestartRequired, for example, yields
            // InstallationSuccessRestartRequired, and Ok with no restart stays
            // InstallationSuccess.
            if (message.Result == Result.Ok || message.Result == Result.None)
            {
                StateTransition nextTransition = StateTransition.InstallationSuccess;

                if (message.Restart == ApplyRestart.RestartInitiated)
                {
                    nextTransition = StateTransition.InstallationSuccessRestartInitiated;
                }
                else if (message.Restart == ApplyRestart.RestartRequired)
                {
                    nextTransition = StateTransition.InstallationSuccessRestartRequired;
                }

                _events.PublishOnUIThread(new ChangePageMessage(nextTransition));
            }
            else
            {
                // The error text travels as an ERROR_MESSAGE argument, which the shell merges with
                // the transition's own arguments before setting the error page's state.
                _events.PublishOnUIThread(new ChangePageMessage(StateTransition.InstallationError,
                    new KeyValuePair<string, object>("ERROR_MESSAGE", message.ErrorMessage)
                ));
            }
        }

        #endregion

        #region IHandle<PlanCompletedMessage> Members

        /// <summary>
        /// Only marks the header change as due; the header itself is updated in the progress
        /// handler.
        /// </summary>
        public void Handle(PlanCompletedMessage message)
        {
            // Update the header once the installation actually reports progress.
            _installationPhaseNameChangePending = true;
        }

        #endregion
    }
}
