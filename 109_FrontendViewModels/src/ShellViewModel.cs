using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using Frontend.Diagnostics;
using Frontend.Domain;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.VisualFlow;
using Frontend.ViewModels.Helpers;

namespace Frontend.ViewModels
{
    /// <summary>
    /// The shell view model.
    /// </summary>
    public sealed class ShellViewModel : Conductor<object>, IShell, IHandle<ChangePageMessage>, IHandle<SetStateMessage>, IHandle<WorkingStatusMessage>
    {
        /// <summary>
        /// The event aggregator.
        /// </summary>
        private readonly IEventAggregator _events;

        /// <summary>
        /// Application Orchestrator service
        /// </summary>
        private readonly IAppOrchestrator _appOrchestrator;

        /// <summary>
        /// ViewModel Provider service
        /// </summary>
        private readonly IViewModelProvider _viewModelProvider;

        /// <summary>
        /// Burn Orchestrator service
        /// </summary>
        private readonly IBurnOrchestrator _burnOrchestrator;

        /// <summary>
        /// Flow Diagnostics Logger service
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// current page state
        /// </summary>
        private FlowState _currentState;

        /// <summary>
        /// The close window command.
        /// </summary>
        private CloseWindowCommand closeCommand;

        /// <summary>
        /// The list of flow states
        /// </summary>
        private static readonly FlowState[] _flowStates =
        {
            new FlowState
            {
                Id = "START",
                ViewType = typeof(StartPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.ConfirmUninstall, "CONFIRMUNINSTALL"),
                    new FlowTransitionData(StateTransition.AlreadyInstalled, "INSTALLED"),
                    new FlowTransitionData(StateTransition.Update, "LICENSE"),
                    new FlowTransitionData(StateTransition.NotInstalled, "LICENSE")
                }
            },
            new FlowState
            {
                Id = "INSTALLED",
                ViewType = typeof(AlreadyInstalledViewModel),
                Transitions = new []
                {
                    new FlowTransitionData(StateTransition.Next, "AFTER_INSTALL"),
                    new FlowTransitionData(StateTransition.Uninstall, "UNINSTALL"),
                    new FlowTransitionData(StateTransition.Repair, "REPAIR"),
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "LICENSE",
                ViewType = typeof(LicenseAgreementPageViewModel),
                Transitions = new []
                {
                    new FlowTransitionData(StateTransition.Next, "INSTALLING"),
                    new FlowTransitionData(StateTransition.Update, "UPDATE")
                }
            },
            new FlowState
            {
                Id = "CONFIRMUNINSTALL",
                ViewType = typeof(ConfirmUninstallViewModel),
                Transitions = new []
                {
                    new FlowTransitionData(StateTransition.Next, "UNINSTALL"),
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "UNINSTALL",
                ViewType = typeof(InstallingPageViewModel),
                Transitions = new []
                {
                    new FlowTransitionData(StateTransition.InstallationSuccess, "INSTALL SUCCESS"),
                    new FlowTransitionData(StateTransition.InstallationSuccessRestartInitiated, "INSTALL SUCCESS RESTARTING"),
                    new FlowTransitionData(StateTransition.InstallationSuccessRestartRequired, "INSTALL SUCCESS SHOULD RESTART"),
                    new FlowTransitionData(StateTransition.InstallationError, "INSTALL ERROR")
                }
            },
            new FlowState
            {
                Id = "UPDATE",
                ViewType = typeof(InstallingPageViewModel),
                Transitions = new []
                {
                    new FlowTransitionData(StateTransition.InstallationSuccess, "INSTALL SUCCESS"),
                    new FlowTransitionData(StateTransition.InstallationSuccessRestartInitiated, "INSTALL SUCCESS RESTARTING"),
                    new FlowTransitionData(StateTransition.InstallationSuccessRestartRequired, "INSTALL SUCCESS SHOULD RESTART"),
                    new FlowTransitionData(StateTransition.InstallationError, "INSTALL ERROR")
                }
            },
            new FlowState
            {
                Id = "REPAIR",
                ViewType = null,
                Transitions = new FlowTransitionData[0]
            },
            new FlowState
            {
                Id = "INSTALLING",
                ViewType = typeof(InstallingPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.InstallationSuccess, "INSTALL SUCCESS"),
                    new FlowTransitionData(StateTransition.InstallationSuccessRestartInitiated, "INSTALL SUCCESS RESTARTING"),
                    new FlowTransitionData(StateTransition.InstallationSuccessRestartRequired, "INSTALL SUCCESS SHOULD RESTART"),
                    new FlowTransitionData(StateTransition.InstallationError, "INSTALL ERROR")
                }
            },
            new FlowState
            {
                Id = "INSTALL SUCCESS",
                ViewType = typeof(SuccessPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.Next, "AFTER_INSTALL"),
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "INSTALL SUCCESS RESTARTING",
                ViewType = typeof(RestartingPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "INSTALL SUCCESS SHOULD RESTART",
                ViewType = typeof(RestartRequiredPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "INSTALL ERROR",
                ViewType = typeof (ErrorPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.Next, "???"),
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "GENERIC ERROR",
                ViewType = typeof (ErrorPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.Next, "???"),
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "AFTER_INSTALL",
                ViewType = typeof(AfterInstallPageViewModel),
                Transitions = new[]
                {
                    new FlowTransitionData(StateTransition.Quit, "QUIT")
                }
            },
            new FlowState
            {
                Id = "NEXT",
                ViewType = null,
                Transitions = new FlowTransitionData[0]
            }
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellViewModel"/> class.
        /// </summary>
        /// <param name="events">
        /// The event aggregator.
        /// </param>
        /// <param name="appOrchestrator">
        /// ApplicationOrchestrator service.
        /// </param>
        /// <param name="viewModelProvider">
        /// The view model provider.
        /// </param>
        /// <param name="burnOrchestrator">
        /// BurnOrchestrator service.
        /// </param>
        /// <param name="burnContext">
        /// The Burn context (information about the bundle being installed).
        /// </param>
        /// <param name="logger">Flow Diagnostics Logger service</param>
        public ShellViewModel (
            IEventAggregator events, 
            IAppOrchestrator appOrchestrator, 
            IViewModelProvider viewModelProvider, 
            IBurnOrchestrator burnOrchestrator,
            IBurnContext burnContext,
            ILogger logger)
        {
            // Subscribes before the other fields are set. Messages are published on the UI thread,
            // so none are handled until this constructor has returned.
            _events = events;
            _events.Subscribe(this);

            _appOrchestrator = appOrchestrator;
            _viewModelProvider = viewModelProvider;
            _burnOrchestrator = burnOrchestrator;
            _logger = logger;

            // Closing goes through the app orchestrator. Whether it is allowed depends on
            // SetCanExecute, which starts false until OnInitialize runs.
            CloseCommand = new CloseWindowCommand(() => 
            { 
                _appOrchestrator.Quit();
            });

            // Set the title of window
            DisplayName = burnContext.ProductTitle;

            // Set the title in TextHelper
            TextHelper.ProductTitle = burnContext.ProductTitle;
        }
        
        /// <summary>
        /// Activates the screen and displays associated window.
        /// </summary>
        protected override void OnInitialize ()
        {
            base.OnInitialize ();

            // Enables closing before the main window exists. WorkingStatusMessage turns it off
            // later while work runs.
            CloseCommand.SetCanExecute (true);
            _appOrchestrator.InitializeMainWindow ();
        }

        /// <summary>
        ///   Command for closing the window.
        /// </summary>
        public CloseWindowCommand CloseCommand
        {
            get { return closeCommand; }
            private set
            {
                if (closeCommand == value)
                {
                    return; 
                }

                closeCommand = value;
                NotifyOfPropertyChange("CloseCommand");
            }
        }

        #region IHandle<ChangePageMessage> Members

        /// <summary>
        /// Handles the ChangePageMessage message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Handle (ChangePageMessage message)
        {
            if (_currentState == null)
            {
                return;
            }

            // Page changes are ignored until a SetStateMessage has set a current state, so the
            // first page must be reached directly by state id.
            _logger.Information("Page transition requested: {0} -> {1}", _currentState.Id, message.Transition);
            
            //Look for a state in the flow that has the 
            //new message as a valid transition
            FlowTransitionData transition = _currentState.Transitions.FirstOrDefault (
                p => p.TransitionId == message.Transition);

            //if there is a transition, tell everyone that a new state
            //needs to be initialized
            if (transition.TargetStateId != null && transition.TargetStateId != _currentState.Id)
            {
                _logger.Information("Transitioning to {0}", transition.TargetStateId);

                // Transition args come first, then message args. Union removes only pairs equal in
                // both key and value, so the same key with different values appears twice.
                KeyValuePair<string, object>[] args = transition.Args ?? new KeyValuePair<string, object>[0];
                if (message.Args != null && message.Args.Any())
                {
                    args = args.Union(message.Args).ToArray();
                }

                // The state change goes through the aggregator rather than being applied directly,
                // so it passes through the same handler as any other state request.
                _events.PublishOnUIThread (new SetStateMessage (transition.TargetStateId, args));
            }
        }

        #endregion

        #region IHandle<SetStateMessage> Members

        /// <summary>
        /// Handles the SetStateMessage message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Handle (SetStateMessage message)
        {
            // These ids set the guide action before the state lookup. This happens even when the
            // state then turns out to have no view. QUIT returns before the lookup and never
            // changes the page.
            switch (message.StateId)
            {
                case "QUIT":
                    _appOrchestrator.Quit();
                    return;

                case "UNINSTALL":
                    _burnOrchestrator.CurrentInstallerGuideAction = InstallerGuideActions.Uninstall;
                    break;

                // "INSTALL" is not an id in the flow table, so reaching it sets the action and
                // then logs the page as not found.
                case "INSTALL":
                    _burnOrchestrator.CurrentInstallerGuideAction = InstallerGuideActions.Install;
                    break;

                case "UPDATE":
                    _burnOrchestrator.CurrentInstallerGuideAction = InstallerGuideActions.Update;
                    break;
            }

            //Look for the target state
            FlowState newState = _flowStates.FirstOrDefault (s => s.Id == message.StateId);

            //If not found or misconfigured, log an error and transition
            //nowhere
            if (newState == null || newState.ViewType == null)
            {
                _logger.Error ("Page {0} not found. Transition skipped.", message.StateId);
                return;
            }

            //If found, set it as a current state
            _currentState = newState;

            //and instantiate its view
            object view = _viewModelProvider.GetView (_currentState.ViewType);
            if (view != null)
            {
                var activate = true;

                var activateableView = view as IVisualFlowPage;
                if (activateableView != null)
                {
                    // A page can veto its own activation using the state args. The current state
                    // has still been updated.
                    activate = activateableView.BeforeActivation(message.Args);
                }

                if (activate)
                {
                    //and show it
                    ActivateItem(view);
                }
            }
        }

        #endregion

        #region IHandle<WorkingStatusMessage> Members

        public void Handle(WorkingStatusMessage message)
        {
            // Closing is allowed only while no work is reported. The latest message wins and there
            // is no counting, so two overlapping workers are cleared by the first false.
            CloseCommand.SetCanExecute(!message.IsWorking);
        }

        #endregion

        /// <summary>
        ///   The close window command.
        /// </summary>
        public class CloseWindowCommand : ICommand
        {
            /// <summary>
            ///   Occurs when changes occur that affect whether the command should execute.
            /// </summary>
            public event EventHandler CanExecuteChanged;

            private readonly Action _executeAction;
            private bool _canExecute;


            /// <summary>
            ///   Initializes a new instance of the <see cref="CloseWindowCommand" /> class.
            /// </summary>
            /// <param name="executeAction"> The execute action. </param>
            public CloseWindowCommand(Action executeAction)
            {
                _executeAction = executeAction;
            }

            /// <summary>
            ///   Sets a value indicating whether the command can be executed.
            /// </summary>
            /// <param name="canExecute"> True if the command can be executed; otherwise false. </param>
            public void SetCanExecute(bool canExecute)
            {
                // Raises CanExecuteChanged on every call, even when the value did not change, so
                // bound controls always re-query.
                _canExecute = canExecute;

                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot cause a null invocation.
                EventHandler canExecuteChanged = CanExecuteChanged;
                if (canExecuteChanged != null)
                {
                    canExecuteChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            ///   Defines the method that determines whether the command can execute in its current state.
            /// </summary>
            /// <returns> true if this command can be executed; otherwise, false. </returns>
            /// <param name="parameter"> Data used by the command. If the command does not require data to be passed, this object can be set to null. </param>
            public bool CanExecute(object parameter)
            {
                return _canExecute;
            }

            /// <summary>
            ///   Defines the method to be called when the command is invoked.
            /// </summary>
            /// <param name="parameter"> Data used by the command. If the command does not require data to be passed, this object can be set to null. </param>
            public void Execute(object parameter)
            {
                // A null action makes Execute do nothing. CanExecute is not checked here, so
                // calling Execute directly bypasses the flag.
                if (_executeAction != null)
                {
                    _executeAction();
                }
            }
        }
    }
}
