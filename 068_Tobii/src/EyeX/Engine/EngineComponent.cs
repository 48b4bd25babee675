/*
 * Starts the interaction engine and keeps the active eye-tracking host supplied with a configured
 * frame rate. Start subscribes to host changes, stores the current host under a lock, applies the
 * frame rate, raises a starting signal, starts the interaction engine and then begins accepting
 * client connections. Each host change replaces the stored host and applies the frame rate again,
 * and disposal unsubscribes.
 */
using Tobii.EyeX.Core;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.Brokering;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework.States;

using Tobii.Experience.Logging.Abstractions;

using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Engine
{
    public class EngineComponent : DisposableBase
    {
        private readonly IClientManager _clientManager;
        private readonly InteractionEngine _interactionEngine;
        private readonly IStateManager _stateManager;
        private readonly IEyeTrackingHostManager _eyeTrackingHostManager;
        private EyeTrackingConfigurationObserver _eyeTrackingConfigurationHandler;
        private InternalAgentManager _internalAgentManager;
        private INodeGraph _nodeGraph;
        private IEyeTrackingHost _eyeTrackingHost;
        /// <summary>
        /// Guards each write of _eyeTrackingHost, which both Start and the host-changed handler
        /// perform.
        /// </summary>
        private readonly object _hostLock = new object();

        public EngineComponent(InteractionEngine interactionEngine, IEyeTrackingHostManager eyeTrackingHostManager, IStateManager stateManager, IClientManager clientManager, EyeTrackingConfigurationObserver eyeTrackingConfigurationHandler, InternalAgentManager internalAgentManager, INodeGraph nodeGraph)
        {
            _interactionEngine = interactionEngine;
            _eyeTrackingHostManager = eyeTrackingHostManager;
            _stateManager = stateManager;
            _clientManager = clientManager;
            _eyeTrackingConfigurationHandler = eyeTrackingConfigurationHandler;
            _internalAgentManager = internalAgentManager;
            _nodeGraph = nodeGraph;
        }

        public void Start()
        {
            // Subscribing before reading the current host means a change in between still updates
            // the stored host.
            _eyeTrackingHostManager.HostChanged += EyeTrackingHostManagerOnHostChanged;

            lock (_hostLock)
            {
                _eyeTrackingHost = _eyeTrackingHostManager.CurrentActiveHost;
            }

            ApplyConfiguredEyeTrackerFrameRate();

            _stateManager.SetStateValueAsync("signal.engine.internal.starting", true);
            this.LogInfo("Starting interaction engine");
            _interactionEngine.Start(true);
            this.LogInfo("Starting to accept connections");
            // Client connections are accepted only after the interaction engine has been started.
            _clientManager.StartAcceptConnections();
        }

        private void EyeTrackingHostManagerOnHostChanged(object sender, EyeTrackingHostChangedEventArgs args)
        {
            lock (_hostLock)
            {
                // Takes the host from the sender, so the cast throws if the event is raised by
                // anything other than an IEyeTrackingHostManager.
                _eyeTrackingHost = ((IEyeTrackingHostManager)sender).CurrentActiveHost;
            }
            ApplyConfiguredEyeTrackerFrameRate();
        }

        protected override void DisposeManagedResources()
        {
            // Detaches the handler so that later host changes no longer reach this instance.
            _eyeTrackingHostManager.HostChanged -= EyeTrackingHostManagerOnHostChanged;
        }

        private void ApplyConfiguredEyeTrackerFrameRate()
        {
            // A missing setting or a value of 0 leaves the host's frame rate unchanged; a stored
            // 60 is passed to SetFrameRate as 60.
            if (_stateManager.TryGetStateValue(out int configuredFrameRate, "global.trackerFrameRate") && configuredFrameRate != 0)
            {
                _eyeTrackingHost.SetFrameRate(configuredFrameRate);
            }
        }
    }
}
