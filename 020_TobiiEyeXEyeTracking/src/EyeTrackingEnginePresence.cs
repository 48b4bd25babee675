/*
 * Drives a single presence-only device through a state machine. StartEngine or RestartEngine
 * supplies the tracker component, and Initialize hands off to ConnectToEyeTracker. That state
 * creates and connects the device, starts a background event-loop thread and moves to
 * PreparingForTracking, which resolves the screen configuration and settles in Tracking, Idle or
 * WaitingForValidConfiguration. Device notifications, event-loop failures and display changes push
 * the machine back through these states, within the moves StateTransitionIsValid allows. The
 * presence stream runs only while the engine is in Tracking and a subscriber has asked for it
 * through StartStream. Capabilities is a two-entry list, Gaze and Presence, updated as the device
 * appears, disappears and starts or stops streaming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Common.Bugs;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Implements IEyeTrackingEngine for devices that report presence only: gaze appears in the
    /// capability list but no gaze data is ever forwarded, and ConnectStreams keeps only the
    /// presence handler.
    /// </summary>
    sealed class EyeTrackingEnginePresence : StateMachine<EngineState>, IEyeTrackingEngine
    {
        /// <summary>
        /// Created anew on each pass through ConnectToEyeTracker and released by DisposeDevice;
        /// null before the first connect and after disposal.
        /// </summary>
        IPresenceDevice _presenceDevice;
        Thread _eventLoopThread;
        readonly IStateManager _stateManager;
        /// <summary>
        /// Set by ConnectStreams and invoked by Tracker_PresenceData without a null check, so
        /// ConnectStreams must run before the device delivers presence data.
        /// </summary>
        EventHandler<RawPresenceDataEventArgs> _rawPresenceDataReceiver;
        readonly IConfigurationProvider _configProvider;
        ConfigurationStatus _configurationStatus;
        bool _isEyeTrackingEnabled;
        /// <summary>
        /// Set before the event-loop thread starts and cleared in that thread's finally block, so
        /// DisposeDevice breaks and joins the thread only while RunEventLoop may still be
        /// executing.
        /// </summary>
        bool _eventLoopRunning;
        bool _disposed;

        /// <summary>
        /// True only between a successful StartTracking and the next StopPresenceTracking; it keeps
        /// the device stream from being started or stopped twice.
        /// </summary>
        bool _isPresenceTracking;

        readonly ITrackerFactory<IPresenceDevice> _deviceFactory;
        readonly bool _debugSettingDeviceAlwaysPeripheral;
        /// <summary>
        /// Subscriber request recorded by StartStream and StopStream regardless of the engine
        /// state; a later entry into Tracking starts the stream only when this is set.
        /// </summary>
        bool _presenceStreamEnabled;
        EyeTrackerInfo _eyeTrackerInfo;

        IList<Capability> _capabilities;
        /// <summary>
        /// Guards _capabilities; readers of Capabilities get a copy taken under this lock.
        /// </summary>
        readonly object _capabilityLock = new object();

        /// <summary>
        /// Supplied by StartEngine or RestartEngine, because the engine performs no discovery;
        /// without it Initialize and ConnectToEyeTracker fall back to WaitingForDevice.
        /// </summary>
        ITrackerComponent _trackerComponent;

        /// <summary>
        /// Fetched lazily by EnsureStateComponentManager; OnEnterPrepareForTracking dereferences
        /// it, so one of the StartEngine or RestartEngine paths must have run first.
        /// </summary>
        IStateComponentManager _stateComponentManager;

        /// <summary>
        /// Recreated on every Initialize; a change to the tracking spaces of all screens sends the
        /// engine to PreparingForTracking.
        /// </summary>
        SimpleStateChangedNotifier<bool> _trackingspacesChangedNotifier;

        /// <summary>
        /// Set by SuspendEyeTracking and cleared only by StartEngine(trackerComponent) and
        /// RestartEngine; while set, IsEnabled is false even when tracking has been enabled.
        /// </summary>
        bool _isEyeTrackingSuspended;

        /// <summary>
        /// Guards _presenceStreamEnabled and _isPresenceTracking. Monitor locks are re-entrant, so
        /// StartStream and StopStream can hold this lock while calling StartPresenceTracking or
        /// StopPresenceTracking, which take it again.
        /// </summary>
        readonly object _streamLock = new object();


        public event EventHandler<ConfigurationStatus> ConfigurationStatusChanged;
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;

        public bool IsConfiguring
        {
            get
            {
                return true;
            }
            set
            {
                //currently not needed for low-level devices
            }
        }

        public EngineState CurrentEngineState => CurrentState;

        public ConfigurationStatus ConfigurationStatus
        {
            get
            {
                return _configurationStatus;
            }
            // ConfigurationStatusChanged is raised only when the value actually differs, so a
            // repeated preparation with the same result stays silent.
            private set
            {
                if (value == _configurationStatus)
                {
                    return;
                }
                _configurationStatus = value;
                ConfigurationStatusChanged.Raise(this, _configurationStatus);
            }
        }

        public EyeTrackingEnginePresence(IStateManager stateManager, IConfigurationProvider configProvider, ITrackerFactory<IPresenceDevice> deviceFactory)
        {
            _stateManager = stateManager;
            _configProvider = configProvider;
            _deviceFactory = deviceFactory;

            _configurationStatus = ConfigurationStatus.ConfigOK;
            // Read once at construction; later changes to this state value are not picked up.
            _debugSettingDeviceAlwaysPeripheral = _stateManager.GetStateValueOrFallback("global.debugState.deviceAlwaysPeripheral", false);

            AddState(EngineState.NotInitialized);
            AddState(EngineState.Initialize, OnEnterInitialize);
            AddState(EngineState.Idle, OnEnterIdle);
            AddState(EngineState.WaitingForDevice, OnEnterWaitingForDevice);
            AddState(EngineState.ConnectToEyeTracker, OnEnterConnectToEyeTracker);
            AddState(EngineState.WaitingForValidConfiguration, OnEnterWaitingForConfiguration);
            AddState(EngineState.PreparingForTracking, OnEnterPrepareForTracking);
            // Tracking is the only state registered with an exit action, which stops the presence
            // stream whenever the machine leaves it.
            AddState(EngineState.Tracking, OnEnterTracking, OnExitTracking);
            AddState(EngineState.Strobe, OnEnterStrobe);
            AddErrorState(EngineState.Error, OnEnterError);

            // Seeds _capabilities so that SetCapabilityAndNotify and the Capabilities getter have
            // a list from the start.
            ResetCapabilities();
        }

        /// <summary>
        /// Both arguments are ignored; the notifier lambda passes nulls.
        /// </summary>
        void ConfigProviderOnDisplaySettingsChanged(object sender, EventArgs e)
        {
            GotoState(EngineState.PreparingForTracking);
        }

        void OnEnterWaitingForConfiguration()
        {
        }

        /// <summary>
        /// Advertisement for a connected device: presence is available at any time, gaze only while
        /// not tracking, and neither is enabled yet.
        /// </summary>
        void ResetCapabilities()
        {
            Capabilities = new List<Capability>
            {
                new Capability { Id = StreamTypeBits.Gaze, Availability = Availability.NotWhileTracking, Enabled=false},
                new Capability { Id = StreamTypeBits.Presence, Availability = Availability.Always, Enabled=false}
            };
        }

        /// <summary>
        /// With no device connected, both streams are advertised as never available.
        /// </summary>
        void OnEnterWaitingForDevice()
        {
            Capabilities = new List<Capability>
            {
                new Capability { Id = StreamTypeBits.Gaze, Availability = Availability.Never, Enabled=false},
                new Capability { Id = StreamTypeBits.Presence, Availability = Availability.Never, Enabled=false}
            };
        }

        void OnEnterInitialize()
        {
            // Note that this engine doesn't store its tracker component in a state, since it doesn't do any discovery, 
            // and the entry point (StartEngine) gets a tracker component passed in directly

            _trackingspacesChangedNotifier?.Dispose();
            // Disposing the previous notifier first keeps repeated Initialize passes, for example
            // after Strobe, from stacking display-change subscriptions.
            _trackingspacesChangedNotifier = _stateManager.CreateSimpleStateChangedNotifier<bool>("signal.component.trackingSpace.allScreens.changed", _ => ConfigProviderOnDisplaySettingsChanged(null, null));

            if (_trackerComponent != null) // If any caller has given us a predefined Uri, we shouldn't need to search for a connected device
            {
                this.LogInfo("Loveland calling OnTrackerFound()");
                OnTrackerFound();
                return;
            }

            this.LogInfo("No explicit URI set in loveland engine.");
            GotoState(EngineState.WaitingForDevice);
        }

        void OnEnterIdle()
        {
        }

        void OnEnterConnectToEyeTracker()
        {
            // Releases the previous device and its event loop thread before connecting again.
            DisposeDevice();

            if (_trackerComponent == null)
            {
                // This should never get called from this state without having a _trackerComponent defined.

                // But since we can muck around with ENG_UUIDs anything can happen, so 
                // regress state to WaitingForDevice if there is no URI defined - or this will throw.
                this.LogInfo("No explicit URI set for Loveland device in engine.");
                GotoState(EngineState.WaitingForDevice);
                return;
            }

            this.LogInfo(" ------- Connecting using url: " + _trackerComponent.Uri);

            // A fresh device is built for every connect; DisposeDevice removes these two handlers
            // before it disposes the device.
            _presenceDevice = _deviceFactory.Create(_trackerComponent.Uri);
            _presenceDevice.NotificationData += Tracker_Notification;
            _presenceDevice.PresenceData += Tracker_PresenceData;

            // On failure the device stays in _presenceDevice with its handlers attached until the
            // next ConnectToEyeTracker pass or Dispose releases it through DisposeDevice.
            var error = _presenceDevice.Connect();
            if (error != EyeXInternalErrorCode.InternalOk)
            {
                this.LogWarning("EyeTrackingEngine: Connect failed to url: " + _trackerComponent.Uri + " with error: " + error);
                GotoState(EngineState.WaitingForDevice);
                return;
            }

            // Started only after a successful connect; DisposeDevice is the counterpart that
            // breaks and joins this thread.
            CreateAndRunEventLoopThread();

            _configProvider.SetEyeTrackerMounting(_trackerComponent.Uri, _trackerComponent.IntegrationType);

            // Replaces the Never entries set while the engine was waiting for a device.
            ResetCapabilities();
            GotoState(EngineState.PreparingForTracking);
        }

        void OnEnterPrepareForTracking()
        {
            // The previous screen component is deactivated and unresolved before a new one is
            // built for the same tracker Id.
            var oldScreenComponent = _trackerComponent.PrimaryTrackerScreenComponent;
            if (oldScreenComponent != null)
            {
                oldScreenComponent.SetIsInactive();
                _stateComponentManager.UnResolve(oldScreenComponent);
            }

            var trackerScreenComponent = new TrackerScreenComponent(_trackerComponent.Id, _stateManager, _stateComponentManager);
            var configurationStatus = trackerScreenComponent.ResolveScreenDependencies();

            // Only a successful resolution replaces PrimaryTrackerScreenComponent; on any other
            // status the old component stays referenced, now inactive and unresolved.
            if (configurationStatus == ConfigurationStatus.ConfigOK)
            {
                _trackerComponent.PrimaryTrackerScreenComponent = trackerScreenComponent;
                _trackerComponent.SetIsActive();
            }

            ConfigurationStatus = configurationStatus;

            // Example: TrackedMonitorNotAvailableForBuiltInTracker parks the engine in
            // WaitingForValidConfiguration, while every other status, including other failures,
            // continues to Tracking when IsEnabled is true and to Idle otherwise.
            if (ConfigurationStatus == ConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker)
            {
                this.LogDebug("TrackedMonitorNotAvailableForBuiltInTracker");
                GotoState(EngineState.WaitingForValidConfiguration);
            }
            else
            {
                GotoState(IsEnabled ? EngineState.Tracking : EngineState.Idle);
            }
        }

        /// <summary>
        /// Starts the device stream only if a subscriber asked for it and it is not already
        /// running. If StartTracking returns an error, the engine falls back to WaitingForDevice
        /// and the capabilities are left unchanged.
        /// </summary>
        void StartPresenceTracking()
        {
            lock (_streamLock)
            {
                if (!_presenceStreamEnabled)
                {
                    this.LogInfo("Ignore starting presence stream as not enabled (no subscribers)");
                    return;
                }
                if (_isPresenceTracking)
                {
                    this.LogInfo("Ignore starting presence stream as already started");
                    return;
                }

                this.LogInfo("Start presence tracking");
                var error = _presenceDevice.StartTracking();
                if (error != EyeXInternalErrorCode.InternalOk)
                {
                    this.LogInfo("Exception when starting presence stream: " + error);
                    GotoState(EngineState.WaitingForDevice);
                    return;
                }
                this.LogInfo("Started presence stream successfully.");
                _isPresenceTracking = true;
            }
            // Each update raises CapabilitiesChanged only if that entry differs from the stored
            // one.
            SetCapabilityAndNotify(new Capability { Id = StreamTypeBits.Gaze, Availability = Availability.NotWhileTracking, Enabled = false });
            SetCapabilityAndNotify(new Capability { Id = StreamTypeBits.Presence, Availability = Availability.Always, Enabled = true });
            this.LogDebug("Done in StartPresenceTracking");
        }

        void OnEnterTracking()
        {
            StartPresenceTracking();
            // Power save is requested each time Tracking is entered; ActivateMode ignores the
            // request unless the current state is Tracking or Idle.
            ActivateMode(DeviceMode.PowerSave);
        }

        void OnExitTracking()
        {
            StopPresenceTracking();
        }

        /// <summary>
        /// The flag is cleared even when StopTracking reports an error or throws, and errors are
        /// only logged, so a failed stop does not block a later StartPresenceTracking.
        /// </summary>
        void StopPresenceTracking()
        {
            lock (_streamLock)
            {
                if (!_isPresenceTracking)
                {
                    this.LogInfo("Ignore stopping presence stream as not running");
                    return;
                }
                try
                {
                    this.LogInfo("Stop presence tracking");
                    var result = _presenceDevice.StopTracking();
                    if (result != EyeXInternalErrorCode.InternalOk)
                    {
                        this.LogWarning("EyeTrackingEngine: Stop presence stream failed: " + result);
                    }
                    else
                    {
                        this.LogInfo("Successfully stopped the presence stream.");
                    }
                }
                catch (Exception e)
                {
                    this.LogWarning("Exception when trying to stop presence stream: " + e.Message);
                }
                _isPresenceTracking = false;
            }
            // Gaze is left as it is; only Presence is marked disabled.
            SetCapabilityAndNotify(new Capability { Id = StreamTypeBits.Presence, Availability = Availability.Always, Enabled = false });
        }

        void OnEnterStrobe()
        {
        }

        void OnEnterError()
        {
        }

        /// <summary>
        /// newCap.Id must already be in the list, because First throws otherwise. The matching
        /// entry is replaced at the same index, and listeners receive the internal list.
        /// </summary>
        void SetCapabilityAndNotify(Capability newCap)
        {
            lock (_capabilityLock)
            {
                var oldCap = _capabilities.Select(capability => capability).First(capability => capability.Id.Equals(newCap.Id));
                // When Equals reports the entry unchanged, no event is raised.
                if (oldCap.Equals(newCap))
                {
                    return;
                }
                var index = _capabilities.IndexOf(oldCap);
               _capabilities[index] = newCap;
                CapabilitiesChanged.Raise(this, _capabilities);
            }
        }

        /// <summary>
        /// Flag test example: Gaze alone has no Presence bit and returns at once, while
        /// Gaze|Presence proceeds. The request is recorded even outside Tracking so that the next
        /// OnEnterTracking can honour it.
        /// </summary>
        public void StartStream(StreamTypeBits streamType)
        {
            this.LogDebug("Start stream");
            if ((streamType & StreamTypeBits.Presence) == 0) return;

            lock (_streamLock)
            {
                _presenceStreamEnabled = true;
                if (CurrentEngineState!=EngineState.Tracking)
                {
                    this.LogDebug("Ignore start stream " + CurrentEngineState);
                    return;
                }
                StartPresenceTracking();
            }
        }

        /// <summary>
        /// Clears the request. Outside Tracking there is nothing to stop, because leaving Tracking
        /// already ran StopPresenceTracking.
        /// </summary>
        public void StopStream(StreamTypeBits streamType)
        {
            this.LogDebug("Stop stream");
            if ((streamType & StreamTypeBits.Presence) == 0) return;
            
            lock (_streamLock)
            {
                _presenceStreamEnabled = false;
                if (CurrentEngineState != EngineState.Tracking)
                {
                    this.LogDebug("Ignore stop stream " + CurrentEngineState);
                    return;
                }
                StopPresenceTracking();
            }
        }

        /// <summary>
        /// Only PowerSave has an effect and other modes are ignored. Activation is allowed in Idle
        /// as well, but DeactivateMode acts only in Tracking.
        /// </summary>
        public void ActivateMode(DeviceMode deviceMode)
        {
            if (CurrentEngineState != EngineState.Tracking && CurrentEngineState != EngineState.Idle) return;
            if (deviceMode.Equals(DeviceMode.PowerSave))
            {
                _presenceDevice.ActivatePowerSave();
            }
        }

        public void DeactivateMode(DeviceMode deviceMode)
        {
            if (CurrentEngineState != EngineState.Tracking) return;
            if (deviceMode.Equals(DeviceMode.PowerSave))
            {
                _presenceDevice.DeactivatePowerSave();
            } 
        }


        /// <summary>
        /// Returns at once when there is no device, so repeated calls are harmless. Handlers are
        /// detached first so that events raised during teardown no longer reach the engine's
        /// handlers.
        /// </summary>
        void DisposeDevice()
        {
            if (_presenceDevice == null)
                return;

            this.LogDebug("Loveland DisposeEyeTracker.Start");
            _presenceDevice.PresenceData -= Tracker_PresenceData;
            _presenceDevice.NotificationData -= Tracker_Notification;

            // If the loop has already ended on its own, the join is skipped and the stale thread
            // reference is replaced on the next connect.
            if (_eventLoopRunning && _eventLoopThread != null)
            {
                // The break is repeated while waiting, because a thread that has only just
                // started clears it when it enters RunEventLoop.
                do
                {
                    _presenceDevice.BreakEventLoop();
                }
                while (!_eventLoopThread.Join(100));
                _eventLoopThread = null;
            }
            
            _presenceDevice.Dispose();
            _presenceDevice = null;

            this.LogDebug("Loveland DisposeEyeTracker.End");
        }

        /// <summary>
        /// _disposed is set before the device is torn down, so StateTransitionIsValid refuses
        /// transitions requested from the event loop or from notifications during teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.LogInfo("The loveland eye tracking engine is disposing...");

            if (disposing && !_disposed)
            {
                _disposed = true;

                DisposeDevice();

                // The display notifier lives until the engine is disposed; OnEnterInitialize
                // replaces it on each pass.
                _trackingspacesChangedNotifier?.Dispose();

                base.Dispose(true);
            }
        }

        /// <summary>
        /// Only DeviceActivity notifications change state: Inactive goes to Strobe and anything
        /// else to Initialize, which the transition table accepts only from NotInitialized, Strobe
        /// or WaitingForValidConfiguration.
        /// </summary>
        void Tracker_Notification(object sender, Notification notification)
        {
            this.LogInfo("Got notification; " + notification);

            if (notification.Type == NotificationType.DeviceActivity)
            {
                if (notification.Value.ActiveState == ActiveState.Inactive)
                    GotoState(EngineState.Strobe);
                else
                    GotoState(EngineState.Initialize);
            }
        }
        void Tracker_PresenceData(object sender, RawPresenceData rawPresenceData)
        {
            _rawPresenceDataReceiver(this, new RawPresenceDataEventArgs(rawPresenceData));
        }


        /// <summary>
        /// The getter returns a copy taken under the lock. The setter stores its own copy and
        /// raises CapabilitiesChanged unless value.Equals reports it equal to the stored list.
        /// </summary>
        public IEnumerable<Capability> Capabilities
        {
            get
            {
                lock (_capabilityLock)
                {
                    return _capabilities.ToList();
                }
            }
            private set
            {
                lock (_capabilityLock)
                {
                    if (value.Equals(_capabilities))
                        return;
                    _capabilities = value.ToList();
                    CapabilitiesChanged.Raise(this, _capabilities);
                }
            }
        }


        /// <summary>
        /// Avoids re-entering ConnectToEyeTracker and moves the table forbids, such as one from
        /// Tracking, by logging instead of transitioning.
        /// </summary>
        void OnTrackerFound()
        {  
            this.LogDebug("OnTrackerFound CurrentState: " + CurrentState);
            if (CurrentState != EngineState.ConnectToEyeTracker && StateTransitionIsValid(CurrentState, EngineState.ConnectToEyeTracker))
            {
                GotoState(EngineState.ConnectToEyeTracker);
            }
            else
            {
                this.LogDebug(string.Format("OnTrackerFound Ignoring state transition from {0} to {1}", CurrentState, EngineState.ConnectToEyeTracker));
            }
        }

        /// <summary>
        /// The state component manager is fetched before Initialize because the connect path leads
        /// to PreparingForTracking, which uses it.
        /// </summary>
        public void StartEngine()
        {
                this.LogDebug("LOVELAND engine started");

            EnsureStateComponentManager();

            GotoState(EngineState.Initialize);
        }


        public void StartEngine(ITrackerComponent trackerComponent)
        {
            _trackerComponent = trackerComponent;

            _isEyeTrackingSuspended = false;

            StartEngine();
        }

        /// <summary>
        /// Skips Initialize and goes straight to ConnectToEyeTracker. The display-change notifier
        /// from the last Initialize is kept, and the device is rebuilt through DisposeDevice and a
        /// fresh Create.
        /// </summary>
        public void RestartEngine(ITrackerComponent trackerComponent)
        {
            this.LogDebug("LOVELAND engine restarting");

            _trackerComponent = trackerComponent;

            _isEyeTrackingSuspended = false;

            EnsureStateComponentManager();

            GotoState(EngineState.ConnectToEyeTracker);
        }

        void EnsureStateComponentManager()
        {
            if (_stateComponentManager == null)
            {
                // Fetched once from the component.manager state value; later changes to that value
                // are not followed.
                _stateComponentManager = _stateManager.GetStateValue<IStateComponentManager>("component.manager");
            }
        }

        /// <summary>
        /// Enabling does not clear a suspension, so IsEnabled can stay false, and
        /// PreparingForTracking can still choose Idle, until StartEngine or RestartEngine runs.
        /// </summary>
        public void EnableEyeTracking()
        {
            this.LogDebug("LOVELAND engine enable (tracking)");

            _isEyeTrackingEnabled = true;

            if (CurrentEngineState == EngineState.Tracking)
                return;

            GotoState(EngineState.Tracking);
        }

        public void DisableEyeTracking()
        {
            this.LogDebug("LOVELAND engine disabled");

            _isEyeTrackingEnabled = false;

            DisableEyeTracking(false);
        }

        public void SuspendEyeTracking()
        {
            _isEyeTrackingSuspended = true;

            DisableEyeTracking(true);
        }

        /// <summary>
        /// temporary separates suspend from disable: only a permanent disable of a built-in tracker
        /// power-cycles it, after moving to Idle.
        /// </summary>
        void DisableEyeTracking(bool temporary)
        {
            GotoState(EngineState.Idle);

            if (_trackerComponent != null && _trackerComponent.IsBuiltIn && !temporary)
            {
                _trackerComponent.PowerCycle();
            }
        }

        bool IsEnabled => _isEyeTrackingEnabled && !_isEyeTrackingSuspended;

        /// <summary>
        /// Only logs; the frame rate is not applied.
        /// </summary>
        public void SetFrameRate(int frameRate)
        {
            this.LogDebug("LOVELAND engine set frame crate?");
        }

        /// <summary>
        /// The gaze handler is ignored; only presence data is forwarded.
        /// </summary>
        public void ConnectStreams(EventHandler<EyeDataEventArgs> engineGazeData, EventHandler<RawPresenceDataEventArgs> engineRawPresenceData)
        {
            _rawPresenceDataReceiver = engineRawPresenceData;
        }


        /// <summary>
        /// IsBackground keeps the thread from holding the process open. A normal return from
        /// RunEventLoop, such as after BreakEventLoop, leaves the state unchanged, while an
        /// exception sends the engine to WaitingForDevice.
        /// </summary>
        void CreateAndRunEventLoopThread()
        {
            _eventLoopRunning = true;
            _eventLoopThread = new Thread(() =>
            {
                try
                {
                    _presenceDevice.RunEventLoop();
                }

                catch (Exception e)
                {
                    this.LogWarning("An error occurred in the eye tracking presence engine event loop: " + e.Message);
                    GotoState(EngineState.WaitingForDevice);
                }
                finally
                {
                    _eventLoopRunning = false;
                }
            }) { Name = "Presence device event loop", IsBackground = true };

            _eventLoopThread.Start();
        }

        /// <summary>
        /// Disposal is checked before the same-state case, so after Dispose even a self-transition
        /// is refused. Example: an active-device notification while in Tracking requests
        /// Initialize, which is refused because Tracking is not in its list; from Strobe the same
        /// request is accepted.
        /// </summary>
        protected override bool StateTransitionIsValid(EngineState from, EngineState to)
        {
            // Always refuse transitions when disposed
            if (_disposed)
                return false;
            if (from == to)
                return true;
			
            switch (to)
            {
                case EngineState.Initialize:
                    return from == EngineState.NotInitialized || from == EngineState.Strobe || from == EngineState.WaitingForValidConfiguration;
                // Falling back to WaitingForDevice is allowed from every state.
                case EngineState.WaitingForDevice:
                    return true;
                case EngineState.Idle:
                    return from == EngineState.Tracking || from == EngineState.Strobe || from == EngineState.WaitingForValidConfiguration || from == EngineState.PreparingForTracking;
                case EngineState.ConnectToEyeTracker:
                    return from == EngineState.Initialize || from == EngineState.WaitingForDevice || from == EngineState.Strobe || from == EngineState.Idle;
                case EngineState.WaitingForValidConfiguration:
                    return from == EngineState.PreparingForTracking;
                case EngineState.PreparingForTracking:
                    return from == EngineState.Idle || from == EngineState.ConnectToEyeTracker || from == EngineState.WaitingForValidConfiguration || from == EngineState.Tracking;
                case EngineState.Tracking:
                    return from == EngineState.Idle || from == EngineState.Strobe || from == EngineState.PreparingForTracking;
                case EngineState.Strobe:
                    return from == EngineState.Initialize || from == EngineState.Idle || from == EngineState.ConnectToEyeTracker || from == EngineState.PreparingForTracking || from == EngineState.Tracking || from == EngineState.WaitingForValidConfiguration;
                // Error is reachable from every state except Initialize.
                case EngineState.Error:
                    return from != EngineState.Initialize;
                default:
                    return false;
            }
        }
    }
}
