/*
 * Manages one presence eye tracking engine for client code: Start(uri) creates the engine through
 * the engine factory, runs it on its own background thread and moves the host from Idle to
 * Running, while Stop and Dispose move it back to Idle and tear the engine down. Two locks split
 * the shared state: _lock guards the host state and event deduplication, _engineLock guards the
 * engine instance and every call forwarded to it, and where both are held _lock is taken first.
 * The public State combines the host state with the engine's own state. Changes from either side
 * go through OnStateChanged, which raises StateChanged only when that combined value differs from
 * the last one reported. Engine events and raw presence data are re-raised to subscribers, and a
 * state manager observer passes the tracker generation string to the device status manager.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Exposes a basic API for tracker management, and the actual generation of eye tracking data to the
    /// client application.
    /// </summary>
    internal class EyeTrackingHostPresence : IEyeTrackingHost
    {
        private const string EyeTrackingInfoGenerationPath = "eyeTracking.info.generation";

        /// <summary>
        /// Only Idle and Running are assigned to this, always under _lock; the properties below
        /// read _engine only while it is Running.
        /// </summary>
        private HostState _currentHostState = HostState.Idle;
        private readonly IEyeTrackingComponentFactory _componentFactory;
        private readonly IStateManager _stateManager;
        private readonly IEyeTrackingEnginePresenceFactory _eyeTrackingEngineFactory;

        private readonly object _lock = new object();

        private IEyeTrackingEngine _engine;
        private Thread _engineThread;
        /// <summary>
        /// Guards _engine, _engineThread and _isEngineInitialized, and is held across every
        /// forwarded engine call so DisposeEngine cannot tear the engine down in the middle of one.
        /// </summary>
        private readonly object _engineLock = new object();
        /// <summary>
        /// Last combined state reported through StateChanged; it starts at Idle, so the first
        /// change to any non-Idle state is reported.
        /// </summary>
        private EyeTrackingHostState _previousEyeTrackingHostState = EyeTrackingHostState.Idle;

        /// <summary>
        /// Set by Start and cleared by Stop, and read without a lock by IsRunning, so it follows
        /// those calls rather than the engine's own state.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// True from CreateEngine until DisposeEngine; every method that forwards to the engine
        /// checks it before touching _engine.
        /// </summary>
        private bool _isEngineInitialized = false;


        private readonly StateChangedNotifier _deviceInfoGenerationChangedNotifier;
        private readonly IDeviceStatusManager _deviceStatusManager;
        private bool _isObserverAdded = true;

        internal EyeTrackingHostPresence(IEyeTrackingComponentFactory componentFactory, IStateManager stateManager, IDeviceStatusManager deviceStatusManager, IEyeTrackingEnginePresenceFactory eyeTrackingEngineFactory)
        {
            _componentFactory = componentFactory;
            _stateManager = stateManager;
            _deviceStatusManager = deviceStatusManager;
            _eyeTrackingEngineFactory = eyeTrackingEngineFactory;

            // Watches the single generation path; whenever it changes, the handler reads the value
            // as a string and hands it to the device status manager. Because the observer is
            // registered here, this works even before Start.
            _deviceInfoGenerationChangedNotifier = new StateChangedNotifier(_stateManager, new PropertyPath[] { (PropertyPath)EyeTrackingInfoGenerationPath });
            _deviceInfoGenerationChangedNotifier.ObservedStateChanged += (sender, args) =>
                {
                    string generation = args.StateBag.GetValue<string>(EyeTrackingInfoGenerationPath);
                    _deviceStatusManager.SetDeviceGeneration(generation);
                };
            _stateManager.AddObserver(_deviceInfoGenerationChangedNotifier);
        }

        public event EventHandler<EyeDataEventArgs> EyeData;
        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData;
        public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;
        public event EventHandler<System.Collections.Generic.IEnumerable<Capability>> CapabilitiesChanged;
        public event EventHandler<Common.Events.GenericEventArgs<Tobii.EyeX.Config.ConfigurationStatus>> ConfigurationStatusChanged;
        public bool Configuring { get; set; }

        #region Properties

        /// <summary>
        /// When the host is not Running there may be no engine, so this returns the enum default
        /// instead of asking it; EyeTrackerInfo and Capabilities follow the same rule with a new
        /// empty object and an empty list.
        /// </summary>
        public Tobii.EyeX.Config.ConfigurationStatus ConfigurationStatus
        {
            get
            {
                lock (_lock)
                {
                    if (_currentHostState == HostState.Running)
                    {
                        return _engine.ConfigurationStatus;
                    }
                    else
                    {
                        return default(Config.ConfigurationStatus);
                    }
                }
            }
        }

        public EyeTrackerInfo EyeTrackerInfo
        {
            get
            {
                lock (_lock)
                {
                    if (_currentHostState == HostState.Running)
                    {
                        return _engine.EyeTrackerInfo;
                    }
                    else
                    {
                        return new EyeTrackerInfo();
                    }
                }
            }
        }

        public System.Collections.Generic.IEnumerable<Capability> Capabilities
        {
            get
            {
                lock (_lock)
                {
                    if (_currentHostState == HostState.Running)
                    {
                        return _engine.Capabilities;
                    }
                    else
                    {
                        return new System.Collections.Generic.List<Capability>();
                    }
                }
            }
        }

        public EyeTrackingHostState State
        {
            get
            {
                lock (_lock)
                {
                    // Host Idle maps straight through. While Running the answer comes from the
                    // engine: host Running plus engine WaitingForDevice gives WaitingForDevice,
                    // engine Idle is reported as waiting for eye tracking to be enabled, and any
                    // engine state not listed is reported as Initializing.
                    switch (_currentHostState)
                    {
                        case HostState.Idle:
                            return EyeTrackingHostState.Idle;
                        case HostState.Running:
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
                                default:
                                    return EyeTrackingHostState.Initializing;
                            }
                        // Any other HostState value throws, and the exception also leaves
                        // OnStateChanged, which reads this property.
                        default:
                            throw new InvalidEnumArgumentException(
                                string.Format("Invslid host newHostState {0}", _currentHostState));
                    }
                }
            }
        }

        #endregion

        #region Lifecycle

        public void Start()
        {
            throw new NotSupportedException();
        }

        public void Start(Uri uri)
        {
            this.LogInfo("Starting the eye tracking presence host with explicit uri: " + uri);
            // Only an Idle host starts; a call while Running is logged and ignored. All of it runs
            // under _lock, so engine StateChanged callbacks, which also need _lock, wait until the
            // engine exists and the host is marked Running.
            lock (_lock)
            {
                if (_currentHostState != HostState.Idle)
                {
                    this.LogWarning(string.Format("Start request ignored ({0}).", _currentHostState));
                    return;
                }

                // Stop unregisters the generation observer, so a Start after Stop registers it
                // again here, and the first Start does not add it twice.
                if (!_isObserverAdded)
                {
                    _stateManager.AddObserver(_deviceInfoGenerationChangedNotifier);
                    _isObserverAdded = true;
                }

                _isRunning = true;

                CreateEngine();
                // StartEngine is called only after CreateEngine has built the engine and started
                // its thread. The Running transition comes last and raises StateChanged with the
                // state computed from the engine.
                _engine.StartEngine(uri);
                MakeStateTransitionInsideLock(HostState.Running);
            }
        }


        /// <summary>
        /// Creates the engine with Engine_RawPresenceData as its raw data callback, wires its
        /// events and builds the thread that runs it. Its caller, Start, holds _lock, so the lock
        /// order here is _lock then _engineLock.
        /// </summary>
        private void CreateEngine()
        {
            lock (_engineLock)
            {
                _isEngineInitialized = true;
                _engine = _eyeTrackingEngineFactory.CreateEyeTrackingEnginePresence(Engine_RawPresenceData);
                _engine.StateChanged += Engine_StateChanged;
                // Configuration status, tracker info and capability changes are re-raised with the
                // engine as sender, unlike raw presence data, which is re-raised with the host as
                // sender.
                _engine.ConfigurationStatusChanged += (sender, status) => ConfigurationStatusChanged.Raise(sender, new Common.Events.GenericEventArgs<Config.ConfigurationStatus>(status));
                _engine.EyeTrackerInfoChanged += (sender, info) => EyeTrackerInfoChanged.Raise(sender, info);
                _engine.CapabilitiesChanged += (sender, caps) => CapabilitiesChanged.Raise(sender, caps);

                _engineThread = new Thread(() =>
                {
                    // An exception from Run is logged and only ends this thread, rather than going
                    // unhandled and ending the process; the host state is not changed by it.
                    try
                    {
                        _engine.Run();
                    }
                    catch (Exception ex)
                    {
                        this.LogError("An error occurred on the eye tracking host thread: ", ex);
                    }
                });
            }
            // As a background thread it does not keep the process alive on its own. It starts
            // after _engineLock is released but while Start still holds _lock.
            _engineThread.Name = "Eye tracking presence host thread";
            _engineThread.IsBackground = true;
            _engineThread.Start();
        }

        /// <summary>
        /// The caller must hold _lock. Repeating the current host state does nothing; otherwise the
        /// new state is stored before OnStateChanged runs, because State reads _currentHostState to
        /// compute what is reported.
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

        /// <summary>
        /// Raised from the engine, possibly on its own thread, and calls OnStateChanged under
        /// _lock.
        /// </summary>
        private void Engine_StateChanged(object sender, EventArgs e)
        {
            // Taking _lock makes engine-driven changes wait for any Start, Stop or Dispose in
            // progress, and checks them against the same _previousEyeTrackingHostState.
            lock (_lock)
            {
                OnStateChanged();
            }
        }

        /// <summary>
        /// Always entered with _lock held, so the lock inside State is re-entered rather than
        /// blocking. If the engine moves from WaitingForDevice to Tracking, one event carrying
        /// Tracking is raised; a later engine event that still maps to Tracking raises nothing.
        /// Handlers run while _lock is held.
        /// </summary>
        private void OnStateChanged()
        {
            EyeTrackingHostState newState = State;
            if (_previousEyeTrackingHostState == newState)
            {
                // Unchanged
                return;
            }
            _previousEyeTrackingHostState = newState;

            StateChanged?.Invoke(this, new EyeTrackingHostStateChangedEventArgs(newState));

            HandleStatistics(newState);
        }

        private void HandleStatistics(EyeTrackingHostState newState)
        {
        }

        public void Stop()
        {
            this.LogInfo("Stopping the eye tracking host.");
            lock (_lock)
            {
                // The observer is removed even when the host is not Running, so Stop on an idle
                // host still unregisters it.
                _stateManager.RemoveObserver(_deviceInfoGenerationChangedNotifier);
                _isObserverAdded = false;

                if (_currentHostState != HostState.Running)
                {
                    this.LogInfo(string.Format("Stop request ignored ({0}).", _currentHostState));
                    return;
                }

                _isRunning = false;
                MakeStateTransitionInsideLock(HostState.Idle);
            }

            // The engine is disposed after _lock is released. DisposeEngine waits for the engine
            // thread, and engine callbacks such as Engine_StateChanged need _lock, so holding it
            // during that wait could block both threads.
            DisposeEngine();
        }

        /// <summary>
        /// A null uri only marks the host Running again, and only while an engine exists. Any other
        /// uri restarts the engine if one exists, then sets Running directly, so no StateChanged is
        /// raised on that path; without an engine it starts the host instead.
        /// </summary>
        public void Restart(Uri uri)
        {
            if (uri == null)
            {
                lock (_lock)
                {
                    if (_isEngineInitialized)
                    {
                        MakeStateTransitionInsideLock(HostState.Running);
                    }
                }
                return;
            }

            bool isEngineInitialized;
            // The flag is read and the restart issued under _engineLock, so the engine cannot be
            // disposed between the check and the call.
            lock (_engineLock)
            {
                isEngineInitialized = _isEngineInitialized;
                if (_isEngineInitialized)
                {
                    _engine.RestartEngine(uri);
                }
            }

            // Start is called only after _engineLock is released, because Start takes _lock and
            // then _engineLock; calling it here with _engineLock held would reverse that order.
            if (!isEngineInitialized)
            {
                Start(uri);
                return;
            }

            lock (_lock)
            {
                _currentHostState = HostState.Running;
            }
        }

        private void DisposeEngine()
        {
            lock (_engineLock)
            {
                // Clearing the flag first turns a second call, such as Dispose after Stop, into a
                // no-op, and makes forwarding methods skip the engine once they get _engineLock.
                if (_isEngineInitialized)
                {
                    _isEngineInitialized = false;
                    this.LogInfo("Disposing the loveland eye tracking engine.");
                    // Abort comes first and Dispose only after Join returns, so the engine is
                    // never disposed while Run is still executing on its thread.
                    _engine.Abort();
                    _engineThread.Join();
                    _engine.Dispose();
                    _engine = null;
                    _engineThread = null;
                    this.LogInfo("Done.");
                }
            }
        }
        #endregion

        #region Interaction

        public bool IsRunning()
        {
            return _isRunning;
        }
        #endregion

        /// <summary>
        /// Like the stream and mode methods below, this is forwarded to the engine under
        /// _engineLock and quietly does nothing when no engine exists, for example before Start or
        /// after Stop.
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

        public void StartStream(DevicesCommunication.StreamTypeBits streamType)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.StartStream(streamType);
                }
            }
        }

        public void StopStream(DevicesCommunication.StreamTypeBits streamType)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.StopStream(streamType);
                }
            }
        }

        public void ActivateMode(DevicesCommunication.DeviceMode deviceMode)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.ActivateMode(deviceMode);
                }
            }
        }

        public void DeactivateMode(DevicesCommunication.DeviceMode deviceMode)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.DeactivateMode(deviceMode);
                }
            }
        }

        public void SetFrameRate(int frameRate)
        {
            //not implemented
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

        #region Disposal
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            this.LogInfo("Disposing the eye tracking presence host.");

            // Guarded by _isDisposed so only the first call does any work. Unlike Stop, it moves
            // to Idle from any host state, then disposes the engine outside _lock for the same
            // reason as Stop.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
                _stateManager.RemoveObserver(_deviceInfoGenerationChangedNotifier);
                MakeStateTransitionInsideLock(HostState.Idle);
            }

            DisposeEngine();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Passed to the engine factory as the raw data callback; re-raises each sample with the
        /// host as sender, on whatever thread the engine calls it from.
        /// </summary>
        private void Engine_RawPresenceData(object sender, RawPresenceDataEventArgs e)
        {
            RawPresenceData?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Set once, by Dispose under _lock.
        /// </summary>
        private bool _isDisposed = false;
    }
}
