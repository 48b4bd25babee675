/*
 * Hosts a single eye tracking engine for a tracker component and turns its state into public host
 * state and events. Start stores the component, builds the engine through the factory, wires the
 * engine's streams and events to this host's events, runs the engine loop on a background thread
 * and then starts it. Stop only suspends the engine, and the next Start or Dispose tears it down.
 * _engineLock guards the engine and its initialized flag, and _hostStatelock guards host state and
 * the last raised public state. Code here that needs both takes _hostStatelock first. StateChanged
 * fires only when the derived public state changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Events;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using ScreenInformation = Tobii.EyeX.EyeTracking.StateComponents.ScreenInformation;

namespace Tobii.EyeX.EyeTracking
{
    internal class TrackerComponentHost : IEyeTrackingHost, IDisposable
    {
        /// <summary>
        /// Guards _engine and _isEngineInitialized. The forwarding methods check the flag under
        /// this lock, so a call made while no engine exists is dropped without error.
        /// </summary>
        private readonly object _engineLock = new object();
        /// <summary>
        /// Guards _currentHostState and _previousEyeTrackingHostState. C# lock is reentrant, so
        /// OnStateChanged can take it again when its caller already holds it.
        /// </summary>
        private readonly object _hostStatelock = new object();

        /// <summary>
        /// All three dependencies are required. The constructor only stores them, so no engine or
        /// thread exists until Start.
        /// </summary>
        internal TrackerComponentHost(IStateManager stateManager, IStateComponentManager stateComponentManager, IMonitorInfoProvider monitorInfoProvider)
        {
            if (stateManager == null)
            {
                throw new ArgumentNullException(nameof(stateManager));
            }

            if (stateComponentManager == null)
            {
                throw new ArgumentNullException(nameof(stateComponentManager));
            }

            if (monitorInfoProvider == null)
            {
                throw new ArgumentNullException(nameof(monitorInfoProvider));
            }

            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            _monitorInfoProvider = monitorInfoProvider;
        }

        /// <summary>
        /// Always throws, because a start needs a tracker component and an engine factory; use the
        /// two-argument overload instead.
        /// </summary>
        public void Start()
        {
            throw new InvalidOperationException("TrackerComponentHost cannot be started without a ITrackerComponent");
        }

        /// <summary>
        /// Targets HostState.Started. The request is ignored unless the host is Idle.
        /// </summary>
        public void Start(ITrackerComponent trackerComponent, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            Start(trackerComponent, HostState.Started, eyeTrackingEngineFactory);
        }

        /// <summary>
        /// Moves a Started host to Idle and suspends its engine without disposing it, so the engine
        /// and its thread stay alive until the next Start or Dispose. In any other state the
        /// request is logged and ignored.
        /// </summary>
        public void Stop()
        {
            this.LogInfo("Stopping the eye tracking host.");
            lock (_hostStatelock)
            {
                if (_currentHostState != HostState.Started)
                {
                    this.LogInfo($"Stop request ignored ({_currentHostState}).");

                    return;
                }

                // The transition runs first, so StateChanged reports Idle before the engine is
                // suspended. _isEngineInitialized stays true, so the forwarding methods still
                // reach the suspended engine.
                MakeStateTransitionInsideLock(HostState.Idle);
                _engine.SuspendEyeTracking();
                this.LogInfo("Eyetracking suspended.");
            }
        }

        /// <summary>
        /// Swaps in a new tracker component, restarts the existing engine with it if one exists,
        /// and then forces the host to Started.
        /// </summary>
        public void Restart(ITrackerComponent trackerComponent)
        {
            lock (_engineLock)
            {
                _trackerComponent = trackerComponent;
                if (_isEngineInitialized)
                {
                    _engine.RestartEngine(trackerComponent);
                }
            }

            // The field is set directly rather than through MakeStateTransitionInsideLock, so this
            // call raises no StateChanged itself. No handlers are attached to the new component
            // here; Start attaches them when its component differs from
            // _subscribedTrackerComponent.
            lock (_hostStatelock)
            {
                _currentHostState = HostState.Started;
            }
        }

        /// <summary>
        /// The statistic is recorded on every call, even when no engine exists and the request is
        /// dropped.
        /// </summary>
        public void EnableEyeTracking()
        {
            StatisticRecorderWrapper.Record("eyetracking.enabled");
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.EnableEyeTracking();
                }
            }
        }

        /// <summary>
        /// Mirrors EnableEyeTracking: the statistic is recorded whether or not an engine exists.
        /// </summary>
        public void DisableEyeTracking()
        {
            StatisticRecorderWrapper.Record("eyetracking.disabled");
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.DisableEyeTracking();
                }
            }
        }

        /// <summary>
        /// With no primary screen component, the null-conditional yields null, so the method
        /// returns false and the bounds are Rectangle.Empty.
        /// </summary>
        public bool TryGetScreenBounds(out Rectangle screenBounds)
        {
            var screenBoundsOrNull = _trackerComponent.PrimaryTrackerScreenComponent?.ScreenInformation.ScreenBounds;

            if (screenBoundsOrNull.HasValue)
            {
                screenBounds = screenBoundsOrNull.Value;
                return true;
            }

            screenBounds = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// Follows the same pattern as TryGetScreenBounds, using the size of the primary screen
        /// plane. It returns false with Size.Empty when there is no primary screen component.
        /// </summary>
        public bool TryGetDisplaySize(out Size displaySize)
        {
            var screenPlaneWidthAndHeightMm = _trackerComponent.PrimaryTrackerScreenComponent?.ScreenPlane.GetSize();

            if (screenPlaneWidthAndHeightMm.HasValue)
            {
                displaySize = screenPlaneWidthAndHeightMm.Value;
                return true;
            }

            displaySize = Size.Empty;
            return false;
        }

        /// <summary>
        /// This is the shared start path. It tears down a leftover engine, accepts the request only
        /// from Idle, creates and starts an engine, moves to finalState, subscribes to the
        /// component once, and announces the component's tracker info.
        /// </summary>
        private void Start(ITrackerComponent trackerComponent, HostState finalState, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            this.LogInfo("Starting the eye tracking host with TrackerComponent: " + trackerComponent?.Id);

            // A stopped host still holds its suspended engine. It is released here, outside the
            // host lock, before a new engine is created.
            if (!IsRunning())
            {
                // DisposeEngine joins the engine thread, so running it under _hostStatelock would
                // block every caller of OnStateChanged until the engine loop returns.
                DisposeEngine();
            }

            lock (_hostStatelock)
            {
                // Only an Idle host accepts a start. For example, a second Start while Started is
                // logged and ignored.
                if (_currentHostState != HostState.Idle)
                {
                    this.LogWarning($"Start request ignored ({_currentHostState}).");

                    return;
                }

                _trackerComponent = trackerComponent;
                // The engine is created before the transition, so the State read inside
                // OnStateChanged sees the live engine's state. With _engine still null, the
                // mapping would fall back to the previously raised state.
                CreateAndStartEngine(eyeTrackingEngineFactory);
                MakeStateTransitionInsideLock(finalState);

                // Handlers are attached once per component, so a later start does not attach them again.
                if (!ReferenceEquals(_trackerComponent, _subscribedTrackerComponent))
                {
                    _subscribedTrackerComponent = _trackerComponent;
                    _trackerComponent.PrimaryTrackingSpaceChanged += () => TrackingSpaceChanged?.Invoke();
                    // Gaze validation matters only for components with gaze, so only those get the
                    // handler that toggles the gaze stream.
                    if (_trackerComponent.HasGaze)
                    {
                        SetupGazeValidationChangedHandler();
                    }
                }
                // This is raised after every accepted start, including repeated starts with a
                // component that is already subscribed.
                EyeTrackerInfoChanged?.Raise(this, _trackerComponent.EyeTrackerInfo);
            }
        }

        /// <summary>
        /// Subscribes to gaze validation changes, and each change runs under _hostStatelock. Ok
        /// enables the gaze stream and logs machine and screen details, while any other status
        /// disables the stream. Afterwards the new status is raised and the public state is
        /// re-evaluated.
        /// </summary>
        private void SetupGazeValidationChangedHandler()
        {
            _trackerComponent.GazeTrackingValidationStatusChanged += (configurationStatus, oldConfigurationStatus) =>
            {
                lock (_hostStatelock)
                {
                    // handle any streams here that depend on gaze data. This will only be invoked if we have a gaze stream
                    if (configurationStatus == ConfigurationStatus.Ok)
                    {
                        EnableStream(StreamTypeBits.Gaze);
                        LogMachineInfo();
                        LogScreenInformation(_trackerComponent?.PrimaryTrackerScreenComponent?.ScreenInformation);
                        LogScreenPlane(_trackerComponent?.PrimaryTrackerScreenComponent?.ScreenPlane);
                    }
                    else
                    {
                        this.LogDebug($"Disabling gaze stream due to gaze validation status changed to {configurationStatus}");
                        DisableStream(StreamTypeBits.Gaze);
                    }

                    ConfigurationStatusChanged?.Invoke(this, new GenericEventArgs<ConfigurationStatus>(configurationStatus));
                    // This is needed because the mapping reads GazeTrackingValidationStatus. With
                    // the engine Tracking, a change to a non-Ok status turns the public state from
                    // Tracking into WaitingForValidConfiguration, and a change back to Ok restores
                    // Tracking.
                    OnStateChanged();
                }
            };
        }

        /// <summary>
        /// Under _engineLock, the flag and engine are set and the handlers attached before the loop
        /// thread exists, so the engine has its subscribers before Run begins. The frame rate is
        /// applied and StartEngine called last, once the thread is running.
        /// </summary>
        private void CreateAndStartEngine(IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            lock (_engineLock)
            {
                // With no component there is nothing to build, so the method returns. The flag
                // stays false and the forwarding methods keep dropping calls.
                if (_trackerComponent == null)
                {
                    return;
                }

                _isEngineInitialized = true;
                _engine = eyeTrackingEngineFactory.CreateEyeTrackingEngine(_trackerComponent);

                _engine.TrackerError += OnTrackerError;
                _engine.ConnectStreams(Engine_GazeData, Engine_RawPresenceData, Engine_HeadPoseData);
                _engine.StateChanged += Engine_StateChanged;
                _engine.CapabilitiesChanged += (sender, capabilities) => CapabilitiesChanged.Raise(sender, capabilities);
            }

            // Run executes on its own thread. An exception from it is logged and ends only that
            // thread instead of the process.
            _engineThread = new Thread(() =>
            {
                try
                {
                    _engine.Run();
                }
                catch (Exception e)
                {
                    this.LogWarning("An error occurred on the eye tracking host thread", e);
                }
            });
            _engineThread.Name = "Eye tracking host thread";
            // A background thread does not keep the process alive when it exits.
            _engineThread.IsBackground = true;
            _engineThread.Start();

            // This runs after the flag is set, so SetFrameRate reaches the new engine.
            UpdateFrameRate();
            _engine.StartEngine(_trackerComponent);
        }

        /// <summary>
        /// Re-raises engine errors with this host as the sender.
        /// </summary>
        private void OnTrackerError(object sender, TrackerErrorEventArgs eventArgs)
        {
            TrackerError?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// The request is forwarded only while an engine exists; otherwise it is dropped.
        /// </summary>
        public void SetTrackedEyes(TrackedEyes trackedEyes)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.SetTrackedEyes(trackedEyes);
                }
            }
        }

        /// <summary>
        /// Callers hold _hostStatelock. A transition to the current state is a no-op; otherwise
        /// OnStateChanged decides whether the mapped public state actually changed.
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
        /// Raises StateChanged only when the mapped state differs from the last one raised. For
        /// example, a host state change that still maps to Tracking raises nothing. This can also
        /// run from engine events without the host lock held, so it takes that lock itself.
        /// </summary>
        private void OnStateChanged()
        {
            lock (_hostStatelock)
            {
                this.LogInfo($"State changed. New state: {State}, previousState: {_previousEyeTrackingHostState}, host state: {_currentHostState}, engine state: {_engine?.CurrentEngineState}");

                var newState = State;
                if (newState == _previousEyeTrackingHostState)
                {
                    return;
                }

                _previousEyeTrackingHostState = newState;

                this.LogInfo($"Setting state to: {newState}");
                StateChanged?.Invoke(this, new EyeTrackingHostStateChangedEventArgs(newState));

                // EyeTrackerInfo returns default(EyeTrackerInfo) while in WaitingForDevice, so
                // subscribers receive that default value here.
                if (newState == EyeTrackingHostState.WaitingForDevice)
                {
                    EyeTrackerInfoChanged?.Invoke(this, EyeTrackerInfo);
                }

                // The statistic is recorded only for real changes, because equal states return
                // earlier.
                HandleStatistics(newState);
            }
        }

        /// <summary>
        /// Moves to Idle under the host lock, which raises StateChanged if the public state
        /// changes. The engine is then torn down outside that lock, for the same reason as in
        /// Start. Once _isDisposed is set, later calls return early.
        /// </summary>
        public void Dispose()
        {
            this.LogDebug("Disposing the eye tracking host.");
            lock (_hostStatelock)
            {
                if (_isDisposed)
                {
                    return;
                }

                MakeStateTransitionInsideLock(HostState.Idle);
            }

            DisposeEngine();
            _isDisposed = true;
        }

        /// <summary>
        /// Tears the engine down under _engineLock, so forwarding calls wait until it finishes. It
        /// does nothing when no engine exists.
        /// </summary>
        private void DisposeEngine()
        {
            lock (_engineLock)
            {
                if (!_isEngineInitialized)
                {
                    return;
                }
                // The flag is cleared first, so any caller that takes the lock afterwards skips
                // the engine.
                _isEngineInitialized = false;
                this.LogDebug("Disposing engine...");
                // The host handlers are removed before Abort, so engine state changes during
                // shutdown no longer reach OnStateChanged.
                _engine.TrackerError -= OnTrackerError;
                _engine.StateChanged -= Engine_StateChanged;
                _engine.Abort();
                // Join blocks until Run returns after Abort, so the engine is disposed only once
                // its thread has finished.
                _engineThread.Join();
                _engine.Dispose();
                _engineThread = null;
                _engine = null;
                this.LogDebug("Finished disposing engine.");
            }
        }

        /// <summary>
        /// Applies the frame rate stored under global.trackerFrameRate. A value of 0 is treated as
        /// no setting, and the engine's rate is left unchanged.
        /// </summary>
        private void UpdateFrameRate()
        {
            _stateManager.TryGetStateValue(out int frameRate, "global.trackerFrameRate");
            if (frameRate != 0)
            {
                SetFrameRate(frameRate);
            }
        }

        /// <summary>
        /// Forwards the request to the engine while one exists. Like DisableStream, ActivateMode,
        /// DeactivateMode and SetFrameRate, it drops the request when there is no engine, and
        /// nothing stores it for a later start.
        /// </summary>
        public void EnableStream(StreamTypeBits streamType)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.EnableStream(streamType);
                }
            }
        }

        public void DisableStream(StreamTypeBits streamType)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.DisableStream(streamType);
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

        public void SetFrameRate(int frameRate)
        {
            lock (_engineLock)
            {
                if (_isEngineInitialized)
                {
                    _engine.SetFrameRate(frameRate);
                }
            }
        }

        /// <summary>
        /// Reads false and ignores writes when no engine exists.
        /// </summary>
        public bool Configuring
        {
            get
            {
                lock (_engineLock)
                {
                    return _isEngineInitialized && _engine.IsConfiguring;
                }
            }
            set
            {
                lock (_engineLock)
                {
                    if (_isEngineInitialized)
                    {
                        _engine.IsConfiguring = value;
                    }
                }
            }
        }

        /// <summary>
        /// Computed on each read from the host state, the engine state and the gaze validation
        /// status.
        /// </summary>
        public EyeTrackingHostState State
        {
            get
            {
                lock (_hostStatelock)
                {
                    return HostStateToEyeTrackingHostState(_currentHostState);
                }
            }
        }

        /// <summary>
        /// Reports the component's gaze validation status only when Started with a gaze-capable
        /// component. For example, an Idle host or a component without gaze reports Ok.
        /// </summary>
        public ConfigurationStatus ConfigurationStatus
        {
            get
            {
                lock (_hostStatelock)
                {
                    return _currentHostState == HostState.Started && _trackerComponent.HasGaze ? _trackerComponent.GazeTrackingValidationStatus : ConfigurationStatus.Ok;
                }
            }
        }

        /// <summary>
        /// Returns the default value unless the host is Started and the public state is not
        /// WaitingForDevice, which matches the info raised in OnStateChanged.
        /// </summary>
        public EyeTrackerInfo EyeTrackerInfo
        {
            get
            {
                lock (_hostStatelock)
                {
                    return _currentHostState == HostState.Started && HostStateToEyeTrackingHostState(_currentHostState) != EyeTrackingHostState.WaitingForDevice
                        ? _trackerComponent.EyeTrackerInfo
                        : default(EyeTrackerInfo);
                }
            }
        }

        /// <summary>
        /// Returns a new empty list when the host is not Started or no engine exists.
        /// </summary>
        public IEnumerable<Capability> Capabilities => _currentHostState == HostState.Started && _engine != null
            ? _engine.Capabilities
            : new List<Capability>();

        /// <summary>
        /// Any state other than Idle counts as running. Start uses this to decide whether a
        /// leftover engine must be disposed.
        /// </summary>
        public bool IsRunning()
        {
            return _currentHostState != HostState.Idle;
        }

        private void HandleStatistics(EyeTrackingHostState newState)
        {
            StatisticRecorderWrapper.Record(@"usages.server.hoststate", newState);
        }

        /// <summary>
        /// Engine state changes pass through the same change filter as host transitions.
        /// </summary>
        private void Engine_StateChanged(object sender, EventArgs e)
        {
            OnStateChanged();
        }

        /// <summary>
        /// The three stream handlers re-raise engine data with this host as the sender.
        /// </summary>
        private void Engine_GazeData(object sender, EyeDataEventArgs e)
        {
            EyeData?.Invoke(this, e);
        }

        private void Engine_HeadPoseData(object sender, HeadDataEventArgs e)
        {
            HeadPoseData?.Invoke(this, e);
        }

        private void Engine_RawPresenceData(object sender, RawPresenceDataEventArgs e)
        {
            RawPresenceData?.Invoke(this, e);
        }

        /// <summary>
        /// Null when there is no component or the component has no Uri.
        /// </summary>
        public Uri Uri => _trackerComponent == null || _trackerComponent.Uri == null ? null : _trackerComponent.Uri;

        /// <summary>
        /// Maps eyetracker host state to external state.
        /// External state provides additional information such as initialization or waiting for display initialization.
        /// </summary>
        /// <param name="hostState"></param>
        /// <returns></returns>
        private EyeTrackingHostState HostStateToEyeTrackingHostState(HostState hostState)
        {
            switch (hostState)
            {
                case HostState.Idle:
                    return EyeTrackingHostState.Idle;
                case HostState.Started:
                    if (_engine == null)
                    {
                        // This happens if the engine receives an error while starting
                        return _previousEyeTrackingHostState;
                    }
                    switch (_engine.CurrentEngineState)
                    {
                        // Engine Tracking is reported as Tracking only when the component has no
                        // gaze or its gaze validation is Ok.
                        case EngineState.Tracking:
                            if (_trackerComponent.HasGaze && _trackerComponent.GazeTrackingValidationStatus != ConfigurationStatus.Ok)
                            {
                                // engine already in tracking state, but gaze tracking setting not ok, hold the
                                // state in waiting for configuration to be consistent.
                                return EyeTrackingHostState.WaitingForValidConfiguration;
                            }
                            return EyeTrackingHostState.Tracking;
                        case EngineState.WaitingForDevice:
                            return EyeTrackingHostState.WaitingForDevice;
                        case EngineState.WaitingForConnection:
                            return EyeTrackingHostState.WaitingForConnection;
                        case EngineState.Idle:
                            // An Idle engine under a Started host means eye tracking has not been
                            // enabled yet.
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
                            // Any other engine state is reported as Initializing.
                            return EyeTrackingHostState.Initializing;
                    }
                default:
                    // Only Idle and Started are mapped, and any other value throws.
                    throw new InvalidEnumArgumentException($"Invalid host state {hostState}");
            }
        }

        private void LogMachineInfo()
        {
            // The machine info bag is null when missing. Keys missing from the bag are logged as
            // empty strings.
            IPropertyBag monitorInfo = _stateComponentManager.GetStateValueOrFallback("component.machineInfo.Machine", fallback: (IPropertyBag)null);
            if (monitorInfo == null)
            {
                this.LogInfo("EyeTrackingEngine: Machine info not available");
            }
            else
            {
                this.LogInfo("EyeTrackingEngine: Machine.Manufacturer='" + monitorInfo.GetValueOrFallback<string>("Manufacturer", string.Empty));
                this.LogInfo("EyeTrackingEngine: Machine.Model='" + monitorInfo.GetValueOrFallback<string>("Model", string.Empty));
                this.LogInfo("EyeTrackingEngine: Machine.ModelRange='" + monitorInfo.GetValueOrFallback<string>("Model Range", string.Empty));
            }
        }

        /// <summary>
        /// Logging only; a null argument is logged as null instead of being formatted.
        /// </summary>
        private void LogScreenInformation(ScreenInformation screenInformation)
        {
            if (screenInformation != null)
            {
                this.LogInfo("Tracked screen: " + screenInformation);
            }
            else
            {
                this.LogInfo("screenInformation is null");
            }
        }

        private void LogScreenPlane(Parallelogram3 screenPlane)
        {
            if (screenPlane != null)
            {
                this.LogInfo($"ScreenPlane = (TopLeft={screenPlane.TopLeft}, TopRight={screenPlane.TopRight}, BottomLeft={screenPlane.BottomLeft})");
            }
            else
            {
                this.LogInfo($"screenPlane is null");
            }
        }

        /// <summary>
        /// Builds one message that lists each display device, its monitors and whether each monitor
        /// is removable. Any exception during enumeration is logged as a warning instead of
        /// propagating.
        /// </summary>
        private void LogAvailableMonitors()
        {
            string logMessage = "EyeTrackingEngine: Available display devices and monitors: ";

            try
            {
                foreach (var displayDevice in _monitorInfoProvider.GetAvailableDisplayDevices())
                {
                    logMessage += "\n Display Device: " + displayDevice + " Monitors: ";
                    logMessage = _monitorInfoProvider.GetAvailableMonitors(displayDevice).Aggregate(logMessage, (current, monitor) => current + (monitor.InstanceId + " is removable = " + _monitorInfoProvider.MonitorIsRemovable(monitor) + ", "));
                }
                this.LogInfo(logMessage);

            }
            catch (Exception e)
            {
                this.LogWarning("Error logging available monitors", e);
            }
        }

        /// <summary>
        /// RawPresenceData, EyeData and HeadPoseData are re-raised from the engine stream handlers
        /// with this host as the sender.
        /// </summary>
        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData;
        public event EventHandler<EyeDataEventArgs> EyeData;
        public event EventHandler<HeadDataEventArgs> HeadPoseData;
        /// <summary>
        /// Raised only when the mapped public state changes.
        /// </summary>
        public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;
        /// <summary>
        /// Passes the engine as sender, unlike the other forwarded events.
        /// </summary>
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;
        public event EventHandler<GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged;
        public event Action TrackingSpaceChanged;
        public event EventHandler<TrackerErrorEventArgs> TrackerError;

        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IMonitorInfoProvider _monitorInfoProvider;
        private StateComponents.ITrackerComponent _trackerComponent;
        /// <summary>
        /// Records which component already has this host's handlers, so Start attaches them once
        /// per component.
        /// </summary>
        private StateComponents.ITrackerComponent _subscribedTrackerComponent;
        private IEyeTrackingEngine _engine;
        /// <summary>
        /// True from engine creation until DisposeEngine. It is guarded by _engineLock and checked
        /// before each forwarded call.
        /// </summary>
        private bool _isEngineInitialized;
        private Thread _engineThread;
        /// <summary>
        /// The internal Idle or Started state, from which HostStateToEyeTrackingHostState derives
        /// the public state.
        /// </summary>
        private HostState _currentHostState;
        /// <summary>
        /// The last public state raised by OnStateChanged. The mapping also returns it while
        /// Started without an engine.
        /// </summary>
        private EyeTrackingHostState _previousEyeTrackingHostState;
        /// <summary>
        /// Set after the engine is torn down, which makes later Dispose calls return early.
        /// </summary>
        private bool _isDisposed;
    }
}
