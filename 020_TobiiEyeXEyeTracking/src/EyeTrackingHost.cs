/*
 * Runs an eye-tracking engine on its own background thread and exposes the engine's state,
 * configuration status, tracker info, capabilities and data streams through IEyeTrackingHost.
 * Start builds the engine through the factory, starts it with or without a URI, applies a stored
 * frame rate and moves the host state. Stop and Dispose move the host to Idle and then tear the
 * engine down outside _lock. Two locks split the work: _lock guards the host state and the getters
 * built on it, while _engineLock guards the engine's lifetime and the pass-through commands.
 * Engine state changes are folded into one EyeTrackingHostState, which is raised only when it
 * differs from the last value raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading;
using Tobii.EyeX.Common.Events;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.EyeTracking.Common.Settings;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking
{
    internal sealed class EyeTrackingHost : IEyeTrackingHost
    {
        /// <summary>
        /// _lock guards _currentHostState and the getters built on it, and _engineLock guards
        /// _engine, _engineThread and _isEngineInitialized. Start holds _lock while CreateEngine
        /// takes _engineLock, so any new code needing both must take them in that order.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _engineLock = new object();

        /// <summary>
        /// Start acts only from Idle. RunningWithoutUri marks a host started without a URI, which
        /// State still reports as Idle.
        /// </summary>
        private HostState _currentHostState;
        private readonly IEyeTrackingComponentFactory _componentFactory;
        private IEyeTrackingEngine _engine;
        private Thread _engineThread;
        private readonly IStateManager _stateManager;
        private readonly IConfigApplicationLauncher _configApplicationLauncher;
        private readonly IDeviceStatusManager _deviceStatusManager;
        private readonly IEyeTrackingEngineFactory _eyeTrackingEngineFactory;
        /// <summary>
        /// The last value passed to StateChanged, used to drop repeats of the same public state.
        /// </summary>
        private EyeTrackingHostState _previousEyeTrackingHostState;
        private bool _isRunning = false;
        private bool _isDisposed = false;
        /// <summary>
        /// True from CreateEngine until DisposeEngine. Commands check it under _engineLock so they
        /// never reach a null or disposed engine.
        /// </summary>
        private bool _isEngineInitialized;
        private readonly StateChangedNotifier _deviceInfoGenerationChangedNotifier;

        /// <summary>
        /// Registers the generation notifier at once, so generation changes reach the device status
        /// manager even before Start.
        /// </summary>
        internal EyeTrackingHost(IEyeTrackingComponentFactory componentFactory, IStateManager stateManager, IConfigApplicationLauncher configApplicationLauncher, IDeviceStatusManager deviceStatusManager, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            _componentFactory = componentFactory;
            _stateManager = stateManager;
            _configApplicationLauncher = configApplicationLauncher;
            _deviceStatusManager = deviceStatusManager;
            _eyeTrackingEngineFactory = eyeTrackingEngineFactory;
            // Forwards every change of the device generation to the status manager. Stop and
            // Dispose unregister this observer, and Start registers it again.
            _deviceInfoGenerationChangedNotifier = new StateChangedNotifier(_stateManager, new PropertyPath[] { (PropertyPath)"eyeTracking.info.generation" });
            _deviceInfoGenerationChangedNotifier.ObservedStateChanged += (sender, args) => 
            {
                var generation =args.StateBag.GetValue<string>("eyeTracking.info.generation");
                _deviceStatusManager.SetDeviceGeneration(generation);
            };
            _stateManager.AddObserver(_deviceInfoGenerationChangedNotifier);
        }

        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData;

        public event EventHandler<EyeDataEventArgs> EyeData;

        public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;

        public bool Configuring
        {
            // _engine is read once into a local, so DisposeEngine nulling the field between the
            // check and the use cannot cause a null dereference. Setting the value with no engine
            // does nothing.
            get { var engine = _engine; return engine != null && engine.IsConfiguring; }
            set
            {
                var engine = _engine;
                if (engine == null)
                {
                    return;
                }

                engine.IsConfiguring = value;
            }
        }

        public EyeTrackingHostState State
        {
            get
            {
                EyeTrackingHostState state;
                lock (_lock)
                {
                    state = HostStateToEyeTrackingHostState(_currentHostState);
                }
                return state;
            }
        }

        /// <summary>
        /// Idle and RunningWithoutUri both map to Idle. Running defers to the engine, so
        /// EngineState.Idle becomes WaitingForEyeTrackingToBecomeEnabled, and an engine state with
        /// no case here becomes Initializing. Any other HostState throws.
        /// </summary>
        private EyeTrackingHostState HostStateToEyeTrackingHostState(HostState hostState)
        {
            switch (hostState)
            {
                case HostState.Idle:
                case HostState.RunningWithoutUri:
                    return EyeTrackingHostState.Idle;
                case HostState.Running:
                    // Reading _engine here is sound because Start creates the engine before it
                    // sets Running, and Stop leaves Running before the engine is nulled.
                    switch (_engine.CurrentEngineState)
                    {
                        case EngineState.Tracking:
                            return EyeTrackingHostState.Tracking;
                        case EngineState.WaitingForValidConfiguration:
                            return EyeTrackingHostState.WaitingForValidConfiguration;
                        case EngineState.WaitingForDevice:
                            return EyeTrackingHostState.WaitingForDevice;
                        case EngineState.WaitingForConnection:
                            return EyeTrackingHostState.WaitingForConnection;
                        case EngineState.Idle:
                            return EyeTrackingHostState.WaitingForEyeTrackingToBecomeEnabled;
                        case EngineState.Error:
                            return EyeTrackingHostState.UnknownError;
                        case EngineState.ConnectionError:
                            return EyeTrackingHostState.ConnectionError;
                        case EngineState.Configuring:
                            return EyeTrackingHostState.Configuring;
                        case EngineState.Strobe:
                            return EyeTrackingHostState.Strobe;
                    }
                    return EyeTrackingHostState.Initializing;
            }

            throw new InvalidEnumArgumentException(string.Format("Invalid host state {0}", hostState));
        }

        public event EventHandler<GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged;

        /// <summary>
        /// Any state other than Running, including RunningWithoutUri, reports NotConfigured without
        /// touching the engine.
        /// </summary>
        public ConfigurationStatus ConfigurationStatus
        {
            get
            {
                lock (_lock)
                {
                    return _currentHostState == HostState.Running
                        ? _engine.ConfigurationStatus 
                        : ConfigurationStatus.NotConfigured;
                }
            }
        }

        /// <summary>
        /// A fresh, empty EyeTrackerInfo is returned whenever the host is not Running.
        /// </summary>
        public EyeTrackerInfo EyeTrackerInfo
        {
            get
            {
                lock (_lock)
                {
                    return _currentHostState == HostState.Running
                        ? _engine.EyeTrackerInfo 
                        : new EyeTrackerInfo();
                }
            }
        }

        /// <summary>
        /// While Running, the engine's own sequence is returned as is. Otherwise a new empty list
        /// is returned.
        /// </summary>
        public IEnumerable<Capability> Capabilities
        {
            get
            {
                lock (_lock)
                {
                    return _currentHostState == HostState.Running
                        ? _engine.Capabilities
                        : new List<Capability>();
                }
            }
        }

        /// <summary>
        /// Without a URI the host ends in RunningWithoutUri. It stays reported as Idle until
        /// Restart(null) promotes it to Running.
        /// </summary>
        public void Start()
        {
            this.LogInfo("Starting the eye tracking host.");
            Start(engine => engine.StartEngine(), HostState.RunningWithoutUri);
        }

        public void Start(Uri uri)
        {
            this.LogInfo("Starting the eye tracking host with explicit uri: " + uri);
            Start(engine => engine.StartEngine(uri), HostState.Running);
        }

        /// <summary>
        /// A second Start is logged and ignored. The engine is created and started before the frame
        /// rate is applied and before the state changes. SetFrameRate needs _isEngineInitialized,
        /// and mapping to Running reads _engine.
        /// </summary>
        private void Start(Action<IEyeTrackingEngine> engineStarter, HostState finalState)
        {
            lock (_lock)
            {
                if (_currentHostState != HostState.Idle)
                {
                    this.LogWarning(string.Format("Start request ignored ({0}).", _currentHostState));
                    return;
                }
                _isRunning = true;
                // Removing and then adding re-registers the notifier that Stop or Dispose removed.
                // It also covers a host whose constructor registration is still in place.
                _stateManager.RemoveObserver(_deviceInfoGenerationChangedNotifier);
                _stateManager.AddObserver(_deviceInfoGenerationChangedNotifier);
                CreateEngine();
                engineStarter(_engine);
                CheckFrameRate();
                MakeStateTransitionInsideLock(finalState);
            }
        }

        public void Stop()
        {
            this.LogInfo("Stopping the eye tracking host.");
            lock (_lock)
            {
                _stateManager.RemoveObserver(_deviceInfoGenerationChangedNotifier);
                // Acts from Running and RunningWithoutUri; an Idle host ignores Stop.
                if (_currentHostState == HostState.Idle)
                {
                    this.LogInfo(string.Format("Stop request ignored ({0}).", _currentHostState));
                    return;
                }
                // The state moves to Idle before the engine is disposed, so the getters stop
                // reading _engine before it becomes null.
                _isRunning = false;
                MakeStateTransitionInsideLock(HostState.Idle);
            }
            // This runs outside _lock because it joins the engine thread. That thread may be
            // blocked in Engine_StateChanged waiting for _lock, so holding _lock here could
            // deadlock.
            DisposeEngine();
        }

        /// <summary>
        /// With a null URI only a started host is promoted to Running, with a notification, and the
        /// engine is left alone. With a URI the engine is restarted if one exists. The state is
        /// then set directly, so no StateChanged is raised from here, and an Idle host stays Idle.
        /// </summary>
        public void Restart(Uri uri)
        {
            if (uri == null)
            {
                lock (_lock)
                {
                    if (_currentHostState != HostState.Idle)
                        MakeStateTransitionInsideLock(HostState.Running);
                }
                return;
            }

            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.RestartEngine(uri);
                }
            }

            lock (_lock)
            {
                if (_currentHostState != HostState.Idle)
                    _currentHostState = HostState.Running;
            }
        }

        /// <summary>
        /// Reads the flag without a lock. Dispose does not change it.
        /// </summary>
        public bool IsRunning()
        {
            return _isRunning;
        }

        /// <summary>
        /// Each command below does nothing when no engine exists. Holding _engineLock keeps
        /// DisposeEngine from disposing the engine in the middle of a call.
        /// </summary>
        public void EnableEyeTracking()
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.EnableEyeTracking();
                }
            }
        }

        public void StartStream(StreamTypeBits streamType)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.StartStream(streamType);
                }
            }
        }

        public void StopStream(StreamTypeBits streamType)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.StopStream(streamType);
                }
            }
        }

        public void ActivateMode(DeviceMode deviceMode)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.ActivateMode(deviceMode);
                }
            }
        }

        public void DeactivateMode(DeviceMode deviceMode)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.DeactivateMode(deviceMode);
                }
            }
        }

        public void SetFrameRate(Int32 frameRate)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.SetFrameRate(frameRate);
                }
            }
        }

        public void DisableEyeTracking()
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.DisableEyeTracking();
                }
            }
        }

        /// <summary>
        /// Unlike Stop, this has no Idle check. Calling it again is harmless for the engine because
        /// DisposeEngine returns early once _isEngineInitialized is false.
        /// </summary>
        public void Dispose()
        {
            this.LogInfo("Disposing the eye tracking host.");
            lock (_lock)
            {
                if (_isDisposed) 
                    return;

                _stateManager.RemoveObserver(_deviceInfoGenerationChangedNotifier);
                MakeStateTransitionInsideLock(HostState.Idle);
            }
            DisposeEngine();
        }

        /// <summary>
        /// Handlers are wired under _engineLock before the thread starts, so events raised as soon
        /// as Run begins are not missed.
        /// </summary>
        private void CreateEngine()
        {
            lock (_engineLock)
            {
                _isEngineInitialized = true;
                _engine = _eyeTrackingEngineFactory.CreateEyeTrackingEngine(Engine_GazeData, Engine_RawPresenceData);
                _engine.StateChanged += Engine_StateChanged;
                _engine.ConfigurationStatusChanged += (sender, status) => ConfigurationStatusChanged.Raise(sender, new GenericEventArgs<ConfigurationStatus>(status));
                _engine.EyeTrackerInfoChanged += (sender, status) => EyeTrackerInfoChanged.Raise(sender, status);
                _engine.CapabilitiesChanged += (sender, capabilities) => CapabilitiesChanged.Raise(sender, capabilities);
            }
            // An exception from Run is logged and ends only this thread. IsBackground keeps the
            // thread from holding the process open.
            _engineThread = new Thread(() =>
            {
                try
                {
                    _engine.Run();
                }
                catch (Exception ex)
                {
                    this.LogError("An error occurred on the eye tracking host thread: ", ex);
                }
            })
            {
                Name = "Eye tracking host thread",
                IsBackground = true,
            };
            _engineThread.Start();
        }

        /// <summary>
        /// Abort asks the engine to stop, Join waits for Run to return, and only then is the engine
        /// disposed, so Run never uses a disposed engine. A second call finds the flag cleared and
        /// returns.
        /// </summary>
        private void DisposeEngine()
        {
            lock (_engineLock)
            {
                if (!_isEngineInitialized)
                {
                    return;
                }
                _isEngineInitialized = false;
                this.LogInfo("Disposing engine...");
                _engine.Abort();
                _engineThread.Join();
                _engine.Dispose();
                _engine = null;
                _engineThread = null;
                this.LogInfo("Finished disposing engine.");
            }
        }
        
        /// <summary>
        /// Callers must hold _lock. Setting the same HostState again raises nothing.
        /// </summary>
        private void MakeStateTransitionInsideLock(HostState newHostState)
        {
            if (newHostState == _currentHostState)
            {
                return;
            }
            _currentHostState = newHostState;
            OnStateChanged();
        }

        private void OnStateChanged()
        {
            // The reentrant Monitor lets this take _lock again when called from a transition. From
            // the engine thread, Engine_StateChanged takes _lock first.
            var currentEyeTrackingHostState = State;
            // The check compares mapped public states. For example, Idle moving to
            // RunningWithoutUri changes _currentHostState, but both map to Idle, so no event or
            // statistic follows.
            if (currentEyeTrackingHostState == _previousEyeTrackingHostState)
            {
                return;
            }
            _previousEyeTrackingHostState = currentEyeTrackingHostState;
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot cause a null call. The handlers run synchronously,
            // inside _lock.
            var eyeTrackingHostState = StateChanged;
            if (eyeTrackingHostState != null)
            {
                eyeTrackingHostState(this, new EyeTrackingHostStateChangedEventArgs(currentEyeTrackingHostState));
            }
            // A usage statistic is recorded only for a real change of the public state.
            HandleStatistics(currentEyeTrackingHostState);
        }

        private void HandleStatistics(EyeTrackingHostState newState) {
            StatisticRecorder.Record("usages.server.hoststate", newState);
        }

        /// <summary>
        /// Runs on the engine thread, so _lock is taken here to serialize it with the host's own
        /// transitions.
        /// </summary>
        private void Engine_StateChanged(object sender, EventArgs e)
        {
            lock (_lock)
                OnStateChanged();
        }

        /// <summary>
        /// This callback is handed to the engine factory. It runs on whatever thread the engine
        /// uses and takes no lock, forwarding the same event args with the host as sender.
        /// </summary>
        private void Engine_GazeData(object sender, EyeDataEventArgs e)
        {
            var eyeData = EyeData;
            if (eyeData != null)
            {
                eyeData(this, e);
            }
        }

        /// <summary>
        /// Same forwarding as gaze data, for raw presence samples.
        /// </summary>
        private void Engine_RawPresenceData(object sender, RawPresenceDataEventArgs e)
        {
            var rawPresenceData = RawPresenceData;
            if (rawPresenceData != null)
            {
                rawPresenceData(this, e);
            }
        }

        /// <summary>
        /// A frame rate of 0 from the state store is treated as no stored rate, and the engine
        /// keeps its own. For example, global.trackerFrameRate = 60 leads to SetFrameRate(60).
        /// </summary>
        private void CheckFrameRate()
        {
            var frameRate = 0;
            _stateManager.TryGetStateValue(out frameRate, (PropertyPath)"global.trackerFrameRate");

            if (frameRate != 0)
            {
                SetFrameRate(frameRate);
            }
        }
    }
}
