/*
 * Connects the engine to whichever eye-tracking host is currently active, and registers its
 * engine-wide commands and state signals. The constructor first subscribes to host changes. It
 * then adopts the current host and applies that host's capabilities, builds the enabler and the
 * session handler, registers three command handlers and hooks three state notifiers. A host swap
 * moves the capabilities handler to the new host under _hostlock, and the same lock guards the
 * wake-on-gaze calls. Configuration-tool commands map the requested tool to an application id and
 * turn launch failures into CommandExceptions.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;

using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Threading;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Mediation;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Registry;
using Tobii.EyeX.Core.Nodes;

namespace Tobii.EyeX.Core
{
    public partial class InteractionEngine : DisposableBase
    {
        /// <summary>
        /// Disposed as a whole in DisposeManagedResources, together with the other teardown steps.
        /// </summary>
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        /// <summary>
        /// Replaced each time the host manager reports a change. The swap and the wake-on-gaze
        /// calls read and write it while holding _hostlock.
        /// </summary>
        private IEyeTrackingHost _eyeTrackingHost;
        private readonly IEyeTrackingHostManager _eyeTrackingHostManager;
        private readonly IConfigApplicationManager _configApplicationManager;
        private readonly IWindowManager _windowManager;
        private readonly EyeTrackingEnabler _eyeTrackingEnabler;

        private EyeTrackingSessionHandler _eyeTrackingSessionHandler;

        private readonly INodeGraph _nodeGraph;
        private readonly object _hostlock = new object();
        private readonly IUiDispatcherProvider _uiDispatcherProvider;

        public InteractionEngine(IEyeTrackingHostManager eyeTrackingHostManager, ICommandManager commandManager, IStateManager stateManager,
                                 IConfigApplicationManager configApplicationManager, IWindowManager windowManager, 
                                 INodeGraph nodeGraph,IUserSettings userSettings,
                                 IUiDispatcherProvider uiDispatcherProvider, IRegistryHelper registryHelper, IEyeTrackerToggle eyeTrackerToggle)
        {
            _nodeGraph = nodeGraph;
            _stateManager = stateManager;
            _uiDispatcherProvider = uiDispatcherProvider;

            _eyeTrackingHostManager = eyeTrackingHostManager;
            _configApplicationManager = configApplicationManager;
            _windowManager = windowManager;

            // Subscribing before reading the current host means any host change raised after this
            // point triggers a rebind.
            eyeTrackingHostManager.HostChanged += EyeTrackingHostManagerOnHostChanged;

            // This must run before the capabilities call that follows, because that call reads
            // _eyeTrackingHost.Capabilities. It also requires the manager to have a non-null
            // active host, since the method subscribes to an event on that host.
            UpdateCurrentEyeTrackingHost();

            //Switching capabilities
            EyeTrackingHostOnCapabilitiesChanged(this, _eyeTrackingHost.Capabilities);

            // The enabler is shared: the session handler is built on top of it, and the
            // SetClientPresence handler passes it the client-connection flag.
            _eyeTrackingEnabler = new EyeTrackingEnabler(stateManager, eyeTrackingHostManager, userSettings, registryHelper, eyeTrackerToggle);
            _eyeTrackingSessionHandler = new EyeTrackingSessionHandler(_eyeTrackingEnabler);

            // Registration comes after the enabler is created because the SetClientPresence
            // handler calls _eyeTrackingEnabler.
            RegisterCommands(commandManager);

            // Each notifier calls the given method for its named signal. The anyQueryHandlers flag
            // is passed straight on to the node graph as its interactor-related wants-data
            // setting.
            stateManager.CreateSimpleStateChangedNotifier<bool>("signal.engineStates.anyQueryHandlers", UpdateInteractorRelatedWantsData);
            stateManager.CreateSimpleStateChangedNotifier<object>("signal.mode.activateWakeOnGaze", ActivateWakeOnGaze);
            stateManager.CreateSimpleStateChangedNotifier<object>("signal.mode.deactivateWakeOnGaze", DeactivateWakeOnGaze);
        }


        private void EyeTrackingHostManagerOnHostChanged(object sender, EventArgs args)
        {
            UpdateCurrentEyeTrackingHost();
        }

        /// <summary>
        /// Detaches the capabilities handler from the previous host before adopting the manager's
        /// current host, so a replaced host no longer calls into this engine. Doing this under
        /// _hostlock means the wake-on-gaze handlers never see a host that is only half swapped.
        /// </summary>
        private void UpdateCurrentEyeTrackingHost()
        {
            lock (_hostlock) 
            {
                if (_eyeTrackingHost != null)
                {
                    _eyeTrackingHost.CapabilitiesChanged -= EyeTrackingHostOnCapabilitiesChanged;
                }
                _eyeTrackingHost = _eyeTrackingHostManager.CurrentActiveHost;
                _eyeTrackingHost.CapabilitiesChanged += EyeTrackingHostOnCapabilitiesChanged;
            }
        } 

        /// <summary>
        /// Runs the action synchronously on the UI dispatcher's thread. If the caller is already on
        /// that thread it calls the action directly; otherwise it uses a blocking Invoke.
        /// </summary>
        private void ExecuteActionOnMainThread(Action action)
        {
            if (Thread.CurrentThread != _uiDispatcherProvider.UiDispatcher.Thread)
            {
                _uiDispatcherProvider.UiDispatcher.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        private void ActivateWakeOnGaze(object obj)
        {
            lock (_hostlock) 
            {
                // Mode changes are skipped while the host is not running. Holding the lock keeps
                // the check and the call on the same host instance.
                if(!_eyeTrackingHost.IsRunning()) return;
                _eyeTrackingHost.ActivateMode(DeviceMode.WakeOnGaze);
            }
        }

        private void DeactivateWakeOnGaze(object obj)
        {
            lock (_hostlock)
            {
                if (!_eyeTrackingHost.IsRunning()) return;
                _eyeTrackingHost.DeactivateMode(DeviceMode.WakeOnGaze);
            }
        }

        public void UpdateInteractorRelatedWantsData(bool wantsData)
        {
            _nodeGraph.UpdateInteractorRelatedWantsData(wantsData);
        }

        /// <summary>
        /// The window cache starts before the node graph, and enableDiagnostics is passed on only
        /// to the node graph.
        /// </summary>
        public void Start(bool enableDiagnostics)
        {
            _windowManager.StartWindowsCache();
            _nodeGraph.Start(enableDiagnostics);
        }

        /// <summary>
        /// Undoes the constructor's subscriptions, disposes the owned resources and stops the
        /// window cache, and only then lets the base class finish.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _eyeTrackingHostManager.HostChanged -= EyeTrackingHostManagerOnHostChanged;
            if (_eyeTrackingHost != null)
            {
                _eyeTrackingHost.CapabilitiesChanged -= EyeTrackingHostOnCapabilitiesChanged;
            }
            _disposableResources.Dispose();
            _windowManager.StopWindowsCache();

            base.DisposeManagedResources();
        }

        private void RegisterCommands(ICommandManager commandManager)
        {
            // A SetClientPresence command without an AtLeastOneClientConnected property is ignored
            // without any error. Otherwise the flag is converted to bool and handed to the
            // enabler.
            commandManager.RegisterCommandHandler(Tobii.Interaction.Framework.CommandType.SetClientPresence, cmd =>
            {
                IProperty connected;
                if (!cmd.Data.TryGetProperty("AtLeastOneClientConnected", out connected))
                    return;

                var atLeastOneClientConnected = connected.GetConvertedValue<bool>();
                _eyeTrackingEnabler.SetClientConnected(atLeastOneClientConnected);
            });
            commandManager.RegisterCommandHandler(Tobii.Interaction.Framework.CommandType.LaunchEyeTrackingSettings, cmd =>
            {
                LaunchApplication(ConfigApplicationId.Eye_Tracking_Settings);
            });

            commandManager.RegisterCommandHandler(Tobii.Interaction.Framework.CommandType.LaunchConfigTool, cmd =>
            {

                IProperty value;
                // A missing ConfigurationTool property is rejected as a command argument error
                // rather than being ignored.
                if (!cmd.Data.TryGetProperty("ConfigurationTool", out value))
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Malformed configuration tools argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.CommandArgumentError);
                }

                // Unsupported tools throw inside ConvertToApplicationAction, so nothing is
                // launched for them.
                var tool = value.GetConvertedValue<ConfigurationTool>();
                LaunchApplication(ConvertToApplicationAction(tool));
            });
        }

        /// <summary>
        /// Launches the application with an empty argument string. Only InvalidStatus and
        /// LaunchError become exceptions, and any other result returns normally. The InvalidStatus
        /// message includes the host's current State and ConfigurationStatus so the caller can see
        /// why the launch was refused.
        /// </summary>
        private void LaunchApplication(ConfigApplicationId applicationId)
        {
            var result = _configApplicationManager.TryLaunchApplication(applicationId, "");

            if(result == LaunchConfigApplicationResult.InvalidStatus)
            {
                var errorMessage = new PropertyBagBuilder();
                errorMessage.Add("ErrorMessage",
                    string.Format(
                        "Invalid state to launch configuration tool {0} (EyeTrackingDeviceStatus = {1} and ConfigurationStatus = {2}).",
                        applicationId,
                        _eyeTrackingHost.State,
                        _eyeTrackingHost.ConfigurationStatus));
                throw new CommandException(errorMessage.Build(), ResultCode.ConnectionUnavailable);
            }
            if (result == LaunchConfigApplicationResult.LaunchError)
            {
                var errorMessage = new PropertyBagBuilder();
                errorMessage.Add("ErrorMessage",
                    string.Format(
                        "Failed to launch configuration tool {0}.",
                        applicationId));
                throw new CommandException(errorMessage.Build(), ResultCode.InternalError);
            }
        }

        /// <summary>
        /// Maps a requested tool to the application id to launch; for example, GTCadaptiveSettings
        /// maps to Profile_Manager_Settings. Dashboard, NewWorldsLauncher, Gwm2WorldsLauncher and
        /// any value not listed throw a CommandException with CommandArgumentError.
        /// </summary>
        public static ConfigApplicationId ConvertToApplicationAction(ConfigurationTool configurationTool)
        {
            switch (configurationTool)
            {
                case ConfigurationTool.EyeTrackingSettings:
                    return ConfigApplicationId.Eye_Tracking_Settings;
                case ConfigurationTool.GTCadaptiveSettings:
                    return ConfigApplicationId.Profile_Manager_Settings;
                case ConfigurationTool.Home:
                    return ConfigApplicationId.Home;
                case ConfigurationTool.DotWriter:
                    return ConfigApplicationId.Dot_Writer;
                case ConfigurationTool.Calibration:
                    return ConfigApplicationId.Calibration;
                case ConfigurationTool.Dashboard:
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Unsupported configuration tool argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.CommandArgumentError);
                }
                case ConfigurationTool.Legacy:
                    return ConfigApplicationId.Legacy;
                case ConfigurationTool.NewWorldsLauncher:
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Unsupported configuration tool argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.CommandArgumentError);
                }
                case ConfigurationTool.Gwm2WorldsLauncher:
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Unsupported configuration tool argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.CommandArgumentError);
                }
                case ConfigurationTool.GazeSampleApp:
                    return ConfigApplicationId.GazeSampleApp;
                case ConfigurationTool.PlatformEyeAwareness:
                    return ConfigApplicationId.PlatformEyeAwareness;
                case ConfigurationTool.GameAwareness:
                    return ConfigApplicationId.GameAwareness;
                default:
                {
                    var errorMessage = new PropertyBagBuilder();
                    errorMessage.Add("ErrorMessage", "Unsupported configuration tool argument");
                    throw new CommandException(errorMessage.Build(), ResultCode.CommandArgumentError);
                }
            }
        }
    }
}
