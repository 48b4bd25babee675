/*
 * Drives an eye tracker through a state machine, from startup and connection through calibration,
 * display-area setup and per-stream tracking, and publishes which streams are available and
 * enabled. Public calls such as StartEngine, EnableEyeTracking, EnableStream and the IsConfiguring
 * setter set flags and request state changes. Most state entry actions request the next state
 * themselves, so one call can run several states in a row: Initialize, then WaitingForConnection,
 * then ConnectToEyeTracker, then PreparingForTracking, then Tracking or Idle. Notifications and
 * callbacks from the tracker controller and tracker component come in on other threads and feed
 * the same flags and transitions. StateTransitionIsValid decides which requested moves are
 * allowed.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    using Experience.Logging.Abstractions;
    using Experience.Streaming.Domain.Streams.Device.DisplayId;

    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.Statistics;
    using Tobii.EyeX.Config;
    using Tobii.EyeX.EyeTracking.StateComponents;
    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Framework.States;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using Tobii.StreamEngine;
    using Tobii.EyeX.Common.Extensions;
    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.Tech.NETCommon.Displays;
    using Tobii.Tech.NETCommon.Mathematics;
    using Tobii.Tech.NETCommon.Timing;
    using ScreenInformation = Tobii.EyeX.EyeTracking.StateComponents.ScreenInformation;
    using TrackedEyes = Tobii.EyeX.Config.TrackedEyes;
    using MonitorRotation = Tobii.EyeX.Config.MonitorRotation;

    internal class EyeTrackingEngine : StateMachine<EngineState>, IEyeTrackingEngine
    {
        /// <summary>
        /// The three stream kinds this engine handles. EnableStream and DisableStream use them to
        /// split a combined bitmask into single bits, and the capability tables always hold exactly
        /// these three keys.
        /// </summary>
        private static readonly IEnumerable<StreamTypeBits> HandledCapabilities = new[]
        {
            StreamTypeBits.Gaze,
            StreamTypeBits.Presence,
            StreamTypeBits.HeadPose
        };

        /// <summary>
        /// Serialises the IsConfiguring setter so that the flag change and the matching state
        /// request happen together.
        /// </summary>
        private readonly object _configuringLock = new object();
        /// <summary>
        /// Guards every read and replacement of _capabilities.
        /// </summary>
        private readonly object _capabilityLock = new object();
        /// <summary>
        /// Per-stream permission set by EnableStream and DisableStream. A missing key counts the
        /// same as false, so a stream never starts until EnableStream has been called for it at
        /// least once.
        /// </summary>
        private readonly ConcurrentDictionary<StreamTypeBits, bool> _streamCanBeStarted
            = new ConcurrentDictionary<StreamTypeBits, bool>();

        /// <summary>
        /// Holds the current screen-plane subscription. Assigning a new Disposable disposes the
        /// previous one, so resubscribing never leaves two subscriptions active.
        /// </summary>
        private readonly SerialDisposable _screenPlaneUpdatedSubscription = new SerialDisposable();

        private IEyeTrackerController _eyeTrackerController;
        private readonly IStateManager _stateManager;
        private readonly IConfigurationProvider _configProvider;
        private readonly IMonitorInfoProvider _monitorInfoProvider;
        private ITrackerComponent _trackerComponent;
        /// <summary>
        /// Together with _isEyeTrackingSuspended this forms IsEnabled. The suspended flag is
        /// cleared only by StartEngine and RestartEngine.
        /// </summary>
        private bool _isEyeTrackingEnabled;
        private bool _isEyeTrackingSuspended;
        /// <summary>
        /// These three flags record whether each stream was started on the device. Start methods
        /// return early when their flag is set and stop methods return early when it is clear, so
        /// repeated calls do nothing.
        /// </summary>
        private bool _isPresenceTracking;
        private bool _isGazeTracking;
        private bool _isHeadPoseTracking;
        /// <summary>
        /// Set when exclusive mode starts, so that a later "stopped" notification is acted on only
        /// if the engine actually went into Strobe.
        /// </summary>
        private bool _strobeIsActive;
        private bool _isConfiguring;
        private object _userProfileMappingLock = new object();
        private Dictionary<StreamTypeBits, Capability> _capabilities;
        /// <summary>
        /// Null means no frame rate was requested. A value is applied only on the next connection,
        /// not immediately.
        /// </summary>
        private int? _frameRate;
        private bool _blackBarsActive;
        private readonly object DisplayAreaLock = new object();
        /// <summary>
        /// Null when black-bars support is off; the display-area code then skips every black-bars
        /// step.
        /// </summary>
        private BlackBars _blackBars;
        /// <summary>
        /// The last mapping that was successfully sent to the device. It lets repeated calibration
        /// writes be skipped, and it is cleared on failure and when waiting for a device so the
        /// next attempt writes again.
        /// </summary>
        private UserProfileMappingData _lastWrittenUserProfileMapping;
        /// <summary>
        /// Once set, Dispose returns early and StateTransitionIsValid rejects every transition.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The capabilities have changed. All are now listed even no longer available ones.
        /// </summary>
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;

        /// <summary>
        /// Tracker related errors were received from the C-Api.
        /// </summary>
        public event EventHandler<TrackerErrorEventArgs> TrackerError;

        /// <summary>
        /// Creates a new <see cref="EyeTrackingEngine"/>.
        /// </summary>
        /// <param name="stateManager"></param>
        /// <param name="eyeTrackerController"></param>
        /// <param name="configurationProvider"></param>
        /// <param name="monitorInfoProvider"></param>
        /// <param name="blackBarsSupport"></param>
        public EyeTrackingEngine(
            IStateManager stateManager,
            IEyeTrackerController eyeTrackerController,
            IConfigurationProvider configurationProvider,
            IMonitorInfoProvider monitorInfoProvider,
            bool blackBarsSupport)
        {
            _stateManager = stateManager;
            _eyeTrackerController = eyeTrackerController;
            _configProvider = configurationProvider;
            _monitorInfoProvider = monitorInfoProvider;
            
            // Black-bars handling is created only when the caller asks for it.
            if (blackBarsSupport)
            {
                _blackBars = new BlackBars(monitorInfoProvider);
            }

            this.LogInfo($"Engine black bars support: {blackBarsSupport}");

            // Controller events are wired only when a controller is supplied. Dispose removes the
            // same three handlers.
            if (eyeTrackerController != null)
            {
                _eyeTrackerController.EventLoopError += OnTrackerEventLoopError;
                _eyeTrackerController.NotificationReceived += Tracker_Notification;
                _eyeTrackerController.DisplayIdReceived += DisplayIdReceived;
            }

            // Registers every state with its entry and exit actions. Only Initialize through
            // Tracking carry actions; the remaining states just hold the engine until another call
            // or notification moves it on.
            AddState(EngineState.NotInitialized);
            AddState(EngineState.Initialize, OnEnterInitialize);
            AddState(EngineState.WaitingForDevice, OnEnterWaitingForDevice);
            AddState(EngineState.WaitingForConnection, OnEnterWaitingForConnection);
            AddState(EngineState.ConnectToEyeTracker, OnEnterConnectToEyeTracker);
            AddState(EngineState.PreparingForTracking, OnEnterPrepareTracking);
            AddState(EngineState.Idle);
            AddState(EngineState.Tracking, OnEnterTracking, OnExitTracking);
            AddState(EngineState.ConnectionError);
            AddState(EngineState.Configuring);
            AddState(EngineState.Strobe);
            AddState(EngineState.FirmwareUpgrade);
            AddErrorState(EngineState.Error);
        }

        /// <summary>
        /// An event-loop failure sends the engine back to WaitingForDevice before passing the error
        /// on to TrackerError subscribers.
        /// </summary>
        private void OnTrackerEventLoopError(object sender, TrackerErrorEventArgs eventArgs)
        {
            GotoState(EngineState.WaitingForDevice);

            TrackerError?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Indicates whether configuration (e.g. eye tracking calibration) is in process.
        /// </summary>
        public bool IsConfiguring
        {
            get
            {
                return _isConfiguring;
            }
            set
            {
                // The lock together with the equality check means that setting the current value
                // again requests no transition.
                lock (_configuringLock)
                {
                    if (value == _isConfiguring)
                    {
                        return;
                    }

                    _isConfiguring = value;

                    // Entering configuration is requested directly. Leaving it goes through
                    // PreparingForTracking, which rewrites the display id and then picks Tracking
                    // or Idle. The transition table allows Configuring only from Tracking, Strobe,
                    // Idle or ConnectToEyeTracker.
                    if (_isConfiguring)
                    {
                        GotoState(EngineState.Configuring);
                    }
                    else
                    {
                        GotoState(EngineState.PreparingForTracking);
                    }
                }
            }
        }

        /// <inheritdoc />
        public EngineState CurrentEngineState => CurrentState;

        /// <inheritdoc />
        public IEnumerable<Capability> Capabilities
        {
            get
            {
                // Returns a copied list taken under the lock, so callers never see a dictionary
                // that another thread is replacing.
                lock (_capabilityLock)
                {
                    return _capabilities.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Tracking is wanted only when it has been enabled and is not suspended.
        /// </summary>
        private bool IsEnabled => _isEyeTrackingEnabled && !_isEyeTrackingSuspended;

        public void ConnectStreams(
            EventHandler<EyeDataEventArgs> engineGazeData,
            EventHandler<RawPresenceDataEventArgs> engineRawPresenceData,
            EventHandler<HeadDataEventArgs> engineHeadPoseData)
        {
            // Hands the three data handlers to the controller, which delivers gaze, presence and
            // head-pose samples to them.
            _eyeTrackerController.Configure(engineGazeData, engineRawPresenceData, engineHeadPoseData);
        }

        /// <summary>
        /// Starts the eye tracking engine.
        /// </summary>
        /// <remarks>
        /// Intended just for testing purposes.
        /// </remarks>
        public void StartEngine(ITrackerComponent trackerComponent)
        {
            // The component must be set before the subscriptions and ResetCapabilities run,
            // because both read from it.
            _trackerComponent = trackerComponent;
            _isEyeTrackingSuspended = false;
            _trackerComponent.PrimaryTrackingSpaceChanged += TrackerComponentOnPrimaryTrackingSpaceChanged;
            _trackerComponent.UserProfileMappingDataChanged += TrackerComponentOnUserProfileMappingDataChanged;
            SubscribeToScreenPlaneChanges();
            ResetCapabilities();
            // Initialize is a valid target only from NotInitialized, so StartEngine can drive the
            // engine only once. Later device changes go through RestartEngine.
            GotoState(EngineState.Initialize);
        }

        private void TrackerComponentOnPrimaryTrackingSpaceChanged()
        {
            // The display area is written to the device only while it is in use, in Tracking or
            // Configuring. In every state the screen-plane subscription is renewed, because the
            // primary screen component may have changed.
            switch (CurrentEngineState)
            {
                case EngineState.Tracking:
                case EngineState.Configuring:
                    WriteDisplayAreaToTrackerAndRegistry();
                    break;
            }

            SubscribeToScreenPlaneChanges();
        }

        private void SubscribeToScreenPlaneChanges()
        {
            // Screen-plane updates are ignored unless gaze is streaming. They pass
            // componentChanged false, so only the display area is rewritten, not the display id,
            // EDID or rotation. When no screen component or observable exists, the Disposable
            // becomes null and the previous subscription is dropped.
            _screenPlaneUpdatedSubscription.Disposable =
                _trackerComponent.PrimaryTrackerScreenComponent?.ScreenPlaneUpdatedObservable?
                    .Where(_ => _isGazeTracking)
                    .Subscribe(_ => WriteDisplayAreaToTrackerAndRegistry(false));
        }

        private void TrackerComponentOnUserProfileMappingDataChanged()
        {
            // New calibration or profile data is applied at once while configuring, or while
            // tracking with gaze running. In other states it is picked up the next time gaze
            // starts, through TryPreStartGazeTracking.
            switch (CurrentEngineState)
            {
                case EngineState.Tracking when _isGazeTracking:
                    TrySetCalibrationAndProfileSettings(_trackerComponent.UserProfileMappingData);
                    break;

                case EngineState.Configuring:
                    TrySetCalibrationAndProfileSettings(_trackerComponent.UserProfileMappingData);
                    break;
            }
        }

        /// <summary>
        /// Restarts the eye tracking engine.
        /// </summary>
        /// <remarks>
        /// Intended for use after the eye tracker device has been changed.
        /// </remarks>
        public void RestartEngine(ITrackerComponent trackerComponent)
        {
            // Detaches from the old component before attaching to the new one, so events from the
            // old device no longer reach this engine.
            if (_trackerComponent != null)
            {
                _trackerComponent.PrimaryTrackingSpaceChanged -= TrackerComponentOnPrimaryTrackingSpaceChanged;
                _trackerComponent.UserProfileMappingDataChanged -= TrackerComponentOnUserProfileMappingDataChanged;
            }
            _trackerComponent = trackerComponent;
            _isEyeTrackingSuspended = false;
            _trackerComponent.PrimaryTrackingSpaceChanged += TrackerComponentOnPrimaryTrackingSpaceChanged; 
            _trackerComponent.UserProfileMappingDataChanged += TrackerComponentOnUserProfileMappingDataChanged;
            SubscribeToScreenPlaneChanges();
            ResetCapabilities();
            // Unlike StartEngine, this skips Initialize and goes straight to WaitingForConnection.
            // That state either connects or, if the component is null, falls to WaitingForDevice.
            GotoState(EngineState.WaitingForConnection);
        }

        /// <summary>
        /// Enables eye tracking, i.e. switches from Idle to Tracking state.
        /// </summary>
        public void EnableEyeTracking()
        {
            // Returns early only when tracking is both enabled and not suspended. While suspended,
            // the enabled flag is still set, but IsEnabled stays false until StartEngine or
            // RestartEngine clears the suspension.
            if (IsEnabled)
            {
                return;
            }

            _isEyeTrackingEnabled = true;

            if (CurrentEngineState == EngineState.Tracking)
            {
                this.LogWarning("EnableEyeTracking: Engine is already in tracking state.");
            }

            // Tracking is reachable only from Idle or PreparingForTracking. From any other state
            // the request falls to the transition table.
            GotoState(EngineState.Tracking);
        }

        /// <summary>
        /// Disables eye tracking, i.e. switches from Tracking to Idle state.
        /// </summary>
        public void DisableEyeTracking()
        {
            // When already disabled, the engine only requests Idle. Idle is a valid target only
            // from Tracking or PreparingForTracking.
            if (IsEnabled == false)
            {
                // This test prevents access on the eye tracker controller.
                GotoState(EngineState.Idle);
                return;
            }

            // Clearing the enabled flag first means a later PreparingForTracking chooses Idle
            // instead of Tracking.
            _isEyeTrackingEnabled = false;

            DisableEyeTracking(false);
        }

        /// <summary>
        /// Suspends eye tracking temporarily without updating the isEyeTrackingEnabled attribute.
        /// </summary>
        /// <remarks>
        /// This is intended for use when a fullscreen application is launched.
        /// </remarks>
        public void SuspendEyeTracking()
        {
            // The enabled flag is left unchanged, so the caller's wish to track survives the
            // suspension.
            _isEyeTrackingSuspended = true;

            DisableEyeTracking(true);
        }

        /// <summary>
        /// Both disable paths end here. Leaving Tracking runs OnExitTracking, which stops all three
        /// streams.
        /// </summary>
        private void DisableEyeTracking(bool temporary)
        {
            GotoState(EngineState.Idle);
        }

        public void EnableStream(StreamTypeBits streamType)
        {
            // Example: streamType Gaze|HeadPose marks Gaze and HeadPose as startable and leaves
            // the Presence entry unchanged. Any bits outside the three handled kinds are ignored.
            foreach (var single in HandledCapabilities.Where(s => (streamType & s) != 0))
            {
                _streamCanBeStarted.AddOrUpdate(single,
                    true,
                    (bits, b) => true);
            }

            // Outside Tracking only the permission is recorded. OnEnterTracking then starts the
            // permitted streams.
            if (CurrentEngineState != EngineState.Tracking)
            {
                return;
            }

            if ((streamType & StreamTypeBits.Gaze) != 0)
            {
                StartGazeTracking();
            }

            if ((streamType & StreamTypeBits.Presence) != 0)
            {
                StartPresenceTracking();
            }

            if ((streamType & StreamTypeBits.HeadPose) != 0)
            {
                StartHeadPoseTracking();
            }
        }

        public void DisableStream(StreamTypeBits streamType)
        {
            // Mirrors EnableStream. Marking a stream false keeps it from starting on the next
            // entry into Tracking, as well as stopping it now if the engine is tracking.
            foreach (var single in HandledCapabilities.Where(s => (streamType & s) != 0))
            {
                _streamCanBeStarted.AddOrUpdate(single,
                    false,
                    (bits, b) => false);
            }

            if (CurrentEngineState != EngineState.Tracking)
            {
                return;
            }

            if ((streamType & StreamTypeBits.Gaze) != 0)
            {
                StopGazeTracking();
            }

            if ((streamType & StreamTypeBits.Presence) != 0)
            {
                StopPresenceTracking();
            }

            if ((streamType & StreamTypeBits.HeadPose) != 0)
            {
                StopHeadPoseTracking();
            }
        }

        public void ActivateMode(DeviceMode deviceMode)
        {
            // Modes are switched only when connected and settled in Tracking or Idle. Any mode
            // other than WakeOnGaze is accepted and ignored.
            if (CurrentEngineState != EngineState.Tracking && CurrentEngineState != EngineState.Idle)
            {
                return;
            }

            if (deviceMode.Equals(DeviceMode.WakeOnGaze))
            {
                _eyeTrackerController.Tracker.ActivateWakeOnGaze();
            }
        }

        public void DeactivateMode(DeviceMode deviceMode)
        {
            // Same state gate as ActivateMode, with logging before the mode check.
            if (CurrentEngineState != EngineState.Tracking && CurrentEngineState != EngineState.Idle)
            {
                return;
            }

            this.LogInfo("Deactivating DeviceMode: " + deviceMode);

            if (deviceMode.Equals(DeviceMode.WakeOnGaze))
            {
                _eyeTrackerController.Tracker.DeactivateWakeOnGaze();
            }
        }

        /// <summary>
        /// Sets frame rate that will used during tracking.
        /// </summary>
        public void SetFrameRate(int frameRate)
        {
            _frameRate = frameRate;
        }

        public void SetTrackedEyes(TrackedEyes trackedEyes)
        {
            // The null-conditional calls make this a no-op once Dispose has cleared the
            // controller.
            _eyeTrackerController?.Tracker?.SetTrackedEyes(trackedEyes);
        }

        #region Base class overloads

        protected override void Dispose(bool disposing)
        {
            this.LogInfo("The eye tracking engine is disposing...");

            // Cleanup runs once, and only on the disposing path. It detaches from the component,
            // drops the screen-plane subscription, detaches from and disposes the controller, then
            // lets the base state machine clean up.
            if (disposing)
            {
                //don't run Dispose again if this object is already disposed:
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                if (_trackerComponent != null)
                {
                    _trackerComponent.PrimaryTrackingSpaceChanged -= TrackerComponentOnPrimaryTrackingSpaceChanged;
                    _trackerComponent.UserProfileMappingDataChanged -= TrackerComponentOnUserProfileMappingDataChanged;
                }

                _screenPlaneUpdatedSubscription?.Dispose();

                if (_eyeTrackerController != null)
                {
                    _eyeTrackerController.EventLoopError -= OnTrackerEventLoopError;
                    _eyeTrackerController.NotificationReceived -= Tracker_Notification;
                    _eyeTrackerController.DisplayIdReceived -= DisplayIdReceived;
                    _eyeTrackerController.Dispose();
                    // Clearing the field is what makes later null-conditional calls such as
                    // SetTrackedEyes do nothing.
                    _eyeTrackerController = null;
                }

                base.Dispose(true);
            }
        }

        #endregion

        #region OnEnter actions

        private void OnEnterInitialize()
        {
            // If a current user profile is known, make sure it still exists, otherwise remove it.
            var currentUserProfileName = _stateManager.GetStateValueOrDefault<string>(
                "user.currentprofile.name");

            // A saved user profile name is re-applied only if the configuration still lists it.
            if (!string.IsNullOrEmpty(currentUserProfileName) &&
                _configProvider.GetUserProfiles().Contains(currentUserProfileName))
            {
                _configProvider.SetCurrentUserProfile(currentUserProfileName);
            }
            else
            {
                // If eyeTracking profile is known, try to set it as user.profile as it can exist only if user has active eyetracker client
                var eyetrackingProfileName =
                    _stateManager.GetStateValueOrDefault<string>("eyeTracking.currentprofile.name");
                if (!string.IsNullOrEmpty(eyetrackingProfileName))
                {
                    _stateManager.SetStateValue("user.currentprofile.name",
                        eyetrackingProfileName);
                }
            }

            // Initialization always moves on to WaitingForConnection, whatever happened with the
            // profiles.
            GotoState(EngineState.WaitingForConnection);
        }

        private void OnEnterWaitingForDevice()
        {
            // Forgetting the last written mapping forces calibration to be sent again once a
            // device reconnects.
            _lastWrittenUserProfileMapping = null;

            lock (_capabilityLock)
            {
                // Every handled stream is marked NotAvailable and disabled while no device is
                // present.
                _capabilities = new Dictionary<StreamTypeBits, Capability>();
                foreach (var streamType in HandledCapabilities)
                {
                    _capabilities[streamType] = new Capability
                    {
                        Id = streamType,
                        Availability = Availability.NotAvailable,
                        Enabled = false
                    };
                }

                // Capabilities are marked NotAvailable while no device is present; the event is
                // raised off the lock on a worker thread.
                Task.Run(() =>
                {
                    CapabilitiesChanged?.Invoke(this, _capabilities.Values);
                });
            }
        }

        /// <summary>
        /// Entered after Initialize, after RestartEngine, or from recovery states. The transition
        /// table rejects a re-entry into the same waiting state, so this cannot loop on itself.
        /// </summary>
        private void OnEnterWaitingForConnection()
        {
            // If there is no tracker component, then we go to the disconnected state (such as when there is no tracker connected).
            // Else we try to connect to the eye tracker.
            GotoState(_trackerComponent == null ? EngineState.WaitingForDevice : EngineState.ConnectToEyeTracker);
        }

        private void OnEnterConnectToEyeTracker()
        {
            this.LogDebug($"Connecting to eye tracker ...");

            // Capabilities are rebuilt from the component's reported features before connecting. A
            // failed connect then leads to WaitingForDevice, which marks them all NotAvailable.
            ResetCapabilities();

            // Connect to the tracker.
            EyeXInternalErrorCode result = _eyeTrackerController.Tracker.Connect();
            // A failed connect goes back to WaitingForDevice and reports the error code through
            // TrackerError. No retry happens here; a later RestartEngine or transition leads back
            // to WaitingForConnection.
            if (result != EyeXInternalErrorCode.Ok)
            {
                this.LogWarning($"Connecting to eye tracker failed with error: {result}");
                GotoState(EngineState.WaitingForDevice);

                TrackerError?.Invoke(this, new TrackerErrorEventArgs(result));
                return;
            }

            // The event loop starts only after a successful connect, so notifications and data can
            // arrive from this point on.
            _eyeTrackerController.RunEventLoopThread();

            // The requested frame rate is applied on every successful connect.
            if (_frameRate != null)
            {
                this.LogDebug($"Setting frame rate to {_frameRate.Value}");
                _eyeTrackerController.Tracker.SetFramerate(_frameRate.Value);
            }

            // Restore mounting from registry to state manager.
            _configProvider.SetEyeTrackerMounting(_trackerComponent.Uri, _trackerComponent.IntegrationType);

            // Go to appropriate state after tracker connected
            GotoState(_isConfiguring ? EngineState.Configuring : EngineState.PreparingForTracking);
        }

        private void OnEnterPrepareTracking()
        {
            // Writes the display id before deciding between Tracking and Idle, so the device knows
            // its monitor in both cases.
            WriteDisplayIdToTrackerAndRegistry();

            GotoState(IsEnabled ? EngineState.Tracking : EngineState.Idle);
        }

        private void OnEnterTracking()
        {
            // Each start method checks its own permission and running flag, so only streams
            // allowed through EnableStream actually start.
            StartPresenceTracking();
            StartGazeTracking();
            StartHeadPoseTracking();
        }

        private void OnExitTracking()
        {
            // Runs on every exit from Tracking, including moves to Idle, Strobe, Configuring or
            // WaitingForDevice.
            StopPresenceTracking();
            StopGazeTracking();
            StopHeadPoseTracking();
        }

        private bool TrySetCalibrationAndProfileSettings(UserProfileMappingData mappingData)
        {
            // Serialises calibration writes from the gaze start path and from mapping-change
            // notifications.
            lock (_userProfileMappingLock)
            {
                if (mappingData == null)
                {
                    return false;
                }

                // Re-sending an identical mapping counts as success without touching the device.
                if (mappingData.Equals(_lastWrittenUserProfileMapping))
                {
                    return true;
                }
                
                if (mappingData.Calibration == null || mappingData.Calibration.Data == null)
                {
                    this.LogWarning("Eye tracking engine: Prepare tracking failed: No valid calibration");
                    return false;
                }

                // Holds the engine in PreparingForTracking while the calibration is written, so no
                // other transition can interleave with it.
                StateLock lockState = LockState(EngineState.PreparingForTracking);
                if (!lockState.LockSuccessful)
                {
                    this.LogError("Failed to lock engine state");
                    return false;
                }

                // Recorded before the write so that concurrent duplicates are skipped. It is
                // cleared again if the write fails.
                _lastWrittenUserProfileMapping = mappingData;

                _eyeTrackerController.SetTrackedEyes(mappingData.TrackedEyes);
                EyeXInternalErrorCode result = _eyeTrackerController.Tracker.SetCalibration(mappingData.Calibration);
                this.LogInfo($"Wrote new calibration data with result {result}");

                if (result == EyeXInternalErrorCode.Ok)
                {
                    // On success the lock is released with PendingState as the target state.
                    UnlockState(lockState, PendingState);
                    return true;
                }


                // OperationFailed is additionally counted as a statistic. Every non-Ok result then
                // falls through to the same recovery path below.
                if (result == EyeXInternalErrorCode.OperationFailed)
                {
                    StatisticRecorderWrapper.Record("eyetrackingengine.setcalibration.failure", new object[] {result});
                    this.LogWarning(
                        $"Set calibration failed with error code: {result}. Is this the flex cable issue?");
                }

                _lastWrittenUserProfileMapping = null;
                this.LogWarning("Eye tracking engine: Prepare tracking failed: " + result);

                // Any failed write releases the lock into WaitingForDevice, which marks all
                // capabilities NotAvailable.
                UnlockState(lockState, EngineState.WaitingForDevice);

                // A calibration timeout is also reported through TrackerError, on top of the move
                // to WaitingForDevice.
                if (result == EyeXInternalErrorCode.CalibrationTimeout)
                {
                    this.LogInfo("Calibration timed out, will initiate a restart of device");
                    TrackerError?.Invoke(this, new TrackerErrorEventArgs(result));
                }
            }

            return false;
        }

        private void StartPresenceTracking()
        {
            if (_isPresenceTracking)
            {
                return;
            }

            // Skips the start when no permission was recorded or the recorded value is false.
            if (!_streamCanBeStarted.TryGetValue(StreamTypeBits.Presence, out bool canStartStream))
            {
                return;
            }

            if (!canStartStream)
            {
                return;
            }

            // A failed start only logs and leaves the flag clear, so the next entry into Tracking
            // or the next EnableStream call tries again.
            var result = _eyeTrackerController.Tracker.StartPresenceTracking();
            if (result == EyeXInternalErrorCode.Ok)
            {
                _isPresenceTracking = true;
                this.LogInfo("Started presence stream successfully.");
            }
            else
            {
                this.LogInfo("Error when starting presence stream: " + result);
                _isPresenceTracking = false;
            }
        }

        private void StartGazeTracking()
        {
            if (_isGazeTracking)
            {
                return;
            }

            // Gaze starts only after the component has finished gaze validation. While validation
            // is Pending or Uninitialized, the display area is written so that validation can
            // progress. Any other incomplete status just returns.
            if (_trackerComponent.GazeTrackingValidationStatus != ConfigurationStatus.Completed)
            {
                if (_trackerComponent.GazeTrackingValidationStatus == ConfigurationStatus.Pending ||
                    _trackerComponent.GazeTrackingValidationStatus == ConfigurationStatus.Uninitialized)
                {
                    //Writing display area needs to be done every time the user changes eye tracker mounting in SDK.
                    //Before we can do that we need to know that the eye tracker has been initialized.
                    //Therefore we write the display area on complete every time the Eye Tracker is connected.
                    //Setting display area is "expensive" in comparison with just writing it to registry and state
                    //manager therefore we don't do this otherwise.
                    WriteDisplayAreaToTrackerAndRegistry();
                }

                return;
            }

            if (!_streamCanBeStarted.TryGetValue(StreamTypeBits.Gaze, out bool canStartStream))
            {
                return;
            }

            if (!canStartStream)
            {
                return;
            }

            // Writes the display area and calibration first. Without a valid calibration, gaze is
            // not started.
            if (!TryPreStartGazeTracking())
            {
                this.LogWarning("Eye tracking engine: Pre-start gaze tracking failed, can't start gaze tracking");
                return;
            }

            var result = _eyeTrackerController.Tracker.StartGazeTracking();
            if (result != EyeXInternalErrorCode.Ok)
            {
                _isGazeTracking = false;
                this.LogWarning("Eye tracking engine: Start gaze tracking failed: " + result);
                // A device-side start failure reports gaze as Available but disabled.
                SetCapabilityAndNotify(
                    new Capability
                    {
                        Id = StreamTypeBits.Gaze,
                        Availability = Availability.Available,
                        Enabled = false
                    });

                return;
            }

            _isGazeTracking = true;
            this.LogInfo("Started gaze stream successfully.");

            // Capability listeners are told that gaze is now enabled. A notification goes out only
            // if this differs from the stored capability.
            SetCapabilityAndNotify(
                new Capability
                {
                    Id = StreamTypeBits.Gaze,
                    Availability = Availability.Available,
                    Enabled = true
                });
        }

        private bool TryPreStartGazeTracking()
        {
            // The display area is written before calibration, so the calibration is applied with
            // the current screen geometry.
            WriteDisplayAreaToTrackerAndRegistry();

            return TrySetCalibrationAndProfileSettings(_trackerComponent.UserProfileMappingData);
        }

        private void WriteDisplayAreaToTrackerAndRegistry(bool componentChanged = true)
        {
            try
            {

                // Without a primary screen component there is no geometry to write, so the method
                // returns quietly.
                if (_trackerComponent.PrimaryTrackerScreenComponent == null)
                {
                    this.LogInfo("Failed to set display area as no primary tracking screen component is found");
                    return;
                }

                // Serialises display-area writes from tracking start, screen-plane updates and
                // tracking-space changes.
                lock (DisplayAreaLock)
                {
                    // A changed component also refreshes the display id, EDID mirror and monitor
                    // rotation. Screen-plane updates skip these and pass false.
                    if (componentChanged)
                    {
                        WriteDisplayIdToTrackerAndRegistry();
                        _configProvider.MirrorEdidDataForHidSupport(_trackerComponent.PrimaryTrackerScreenComponent
                            .ScreenInformation.InstanceId);
                        MonitorRotation rotation = _trackerComponent.GetRotation();
                        _configProvider.MirrorMonitorRotationForHidSupport(rotation);
                    }

                    var displayArea = _trackerComponent.PrimaryTrackerScreenComponent.ScreenPlane;
                    // The display area is defined by three corners, top-left, top-right and
                    // bottom-left; the fourth follows from the parallelogram shape.
                    var qaDisplayArea = new Parallelogram3(displayArea.TopLeft, displayArea.TopRight,
                        displayArea.BottomLeft);
                    if (qaDisplayArea == Parallelogram3.Empty)
                    {
                        this.LogInfo("Failed to set display area as it was empty");
                        return;
                    }

                    // The area currently stored on the device, used both for black-bars adjustment
                    // and for deciding whether a write is needed.
                    Parallelogram3 tobiiDisplayArea = _eyeTrackerController.Tracker.GetDisplayArea();

                    var screenInformation = _trackerComponent.PrimaryTrackerScreenComponent.ScreenInformation;

                    bool blackBarsUpdated = false;
                    // Black-bars state is refreshed whenever support is on. The desired area is
                    // adjusted only when the device area is writable and could be read;
                    // AdjustDisplayArea edits qaDisplayArea through ref and reports whether it
                    // changed it.
                    if (_blackBars != null)
                    {
                        BlackBarsActiveUpdate(screenInformation);
                        if (_trackerComponent.HasWritableDisplayArea && tobiiDisplayArea != null)
                        {
                            this.LogDebug(
                                $"Checking for black bars adjustment. Display area: {qaDisplayArea}, screen information: {screenInformation}");
                            blackBarsUpdated = _blackBars.AdjustDisplayArea(screenInformation,
                                _eyeTrackerController.Tracker.GetMountingGeometry(), ref qaDisplayArea);
                        }
                    }

                    // writeToDeviceIsMissed is true when the device's area almost equals the
                    // desired one. In that case the device write further down is skipped.
                    var writeToDeviceIsMissed = tobiiDisplayArea.ToDisplayArea()
                        .AlmostEquals(qaDisplayArea.ToDisplayArea());
                    this.LogInfo(
                        $"Display area on device is different than desired display area: {writeToDeviceIsMissed}. Skipping writing to device.");

                    // The desired area is always stored in configuration and used for the
                    // transformation matrix, even when the device itself is not written.
                    _configProvider.TryStoreDisplayArea(_trackerComponent.Uri,
                        _trackerComponent.PrimaryTrackerScreenComponent.ScreenInformation.InstanceId,
                        qaDisplayArea);
                    _eyeTrackerController.CalculateTransformationMatrix(qaDisplayArea);

                    // Integrations without a writable display area end here, after the
                    // configuration and matrix updates.
                    if (!_trackerComponent.HasWritableDisplayArea)
                    {
                        return;
                    }

                    if (writeToDeviceIsMissed)
                    {
                        return;
                    }

                    // The device is written only when black bars changed the area or the helper
                    // says this screen and integration type need it.
                    if (blackBarsUpdated || TrackerWriterHelper.ShouldWriteDisplayArea(screenInformation,
                            _trackerComponent.IntegrationType))
                    {
                        var result = _eyeTrackerController.Tracker.SetDisplayArea(qaDisplayArea);
                        if (result != EyeXInternalErrorCode.Ok)
                        {
                            this.LogInfo($"Failed to set display area with error code {result}");
                            // A rejected write is handled like a lost device and sends the engine
                            // back to WaitingForDevice.
                            GotoState(EngineState.WaitingForDevice);
                        }
                    }
                }
            }
            catch (NullReferenceException e)
            {
                this.LogDebug($"{e.StackTrace}");
                throw;
            }
        }

        private void BlackBarsActiveUpdate(ScreenInformation screenInformation)
        {
            // Example: with a tolerance of 1e-6, a screen whose aspect ratio is not its native one
            // counts as showing black bars.
            var blackBarsActive = !screenInformation.AspectRatioIsNative(1e-6);

            // Configuration and statistics change only when the value flips. The field starts
            // false, so a native-ratio screen on the first call changes nothing.
            if (_blackBarsActive != blackBarsActive)
            {
                _configProvider.SetBlackBarsActive(blackBarsActive);
                _blackBarsActive = blackBarsActive;
                this.LogInfo("Black bars active changed to " + blackBarsActive);
                StatisticRecorderWrapper.Record("eyetrackingengine.displayarea.blackbarsactive",
                    new object[] {_blackBarsActive});
            }
        }

        private void WriteDisplayIdToTrackerAndRegistry()
        {
            try
            {
                // Without screen information nothing is written, and only a warning is logged.
                if (_trackerComponent.PrimaryTrackerScreenComponent?.ScreenInformation == null)
                {
                    this.LogWarning(
                        "No valid primary tracker screen component or valid screen information when writing display id to tracker and registry, check monitor setup");
                    return;
                }

                var screenInformation = _trackerComponent.PrimaryTrackerScreenComponent.ScreenInformation;

                this.LogInfo(
                    $"Writing display id '{screenInformation.InstanceId}' to registry for tracker '{_trackerComponent.Uri.OriginalString}'");
                // The monitor's instance id is stored in configuration for this tracker URI even
                // when the device itself is not updated.
                _configProvider.SetPhysicalMonitorInstanceId(_trackerComponent.Uri, screenInformation.InstanceId);

                if (!TrackerWriterHelper.ShouldWriteDisplayId(screenInformation,
                        _trackerComponent.IntegrationType))
                {
                    return;
                }

                var edidData = new EdidDataInfoReader().ReadEdidDataInfo(screenInformation.InstanceId.ToString());
                // The desired id combines the instance id with the EDID identifier, which becomes
                // an empty string when no EDID data could be read.
                var desiredDisplayId = new DisplayId(
                    screenInformation.InstanceId.ToString(),
                    (edidData == null) ? string.Empty : edidData.GetMonitorIdentifierBase64EncodedString(),
                    1.ToString("D"),
                    "1.0");

                // A missing controller or tracker falls back to parsing an empty string. The
                // device is written only when its current id is valid and different, so an invalid
                // current id blocks the write.
                var currentDisplayId = _eyeTrackerController?.Tracker?.GetDisplayId() ?? DisplayId.Parse(string.Empty);

                if (currentDisplayId.IsValid && currentDisplayId.DisplayIdString != desiredDisplayId.DisplayIdString)
                {
                    this.LogInfo("Writing display id '" + desiredDisplayId.DisplayIdString + "' to tracker '" +
                                 _trackerComponent.Uri.OriginalString + "'");
                    _eyeTrackerController?.Tracker?.SetDisplayId(desiredDisplayId.DisplayIdString);
                }
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to write Display ID to tracker and/or registry: {ex.Message}", ex);
            }
        }

        private void StartHeadPoseTracking()
        {
            if (_isHeadPoseTracking)
            {
                return;
            }

            // Same permission check as the other streams: the head-pose stream starts only after
            // EnableStream has allowed it.
            if (!_streamCanBeStarted.TryGetValue(StreamTypeBits.HeadPose, out bool canStartStream))
            {
                return;
            }

            if (!canStartStream)
            {
                return;
            }

            // Like presence, a failed start only logs and leaves the flag clear for a later retry.
            var result = _eyeTrackerController.Tracker.StartHeadPoseTracking();
            if (result == EyeXInternalErrorCode.Ok)
            {
                _isHeadPoseTracking = true;
                this.LogInfo("Started head pose stream successfully.");
            }
            else
            {
                this.LogInfo("Error when starting head pose stream: " + result);
                _isHeadPoseTracking = false;
            }
        }

        private void StopPresenceTracking()
        {
            if (!_isPresenceTracking)
            {
                return;
            }

            // The running flag is cleared even if the device reports a failure, so the engine
            // treats the stream as stopped and a later start will try again.
            EyeXInternalErrorCode result = _eyeTrackerController.Tracker.StopPresenceTracking();
            if (result != EyeXInternalErrorCode.Ok)
            {
                this.LogWarning("Eye tracking engine: Stop presence stream failed: " + result);
            }
            else
            {
                this.LogInfo("Successfully stopped the presence stream.");
            }

            _isPresenceTracking = false;
        }

        private void StopGazeTracking()
        {
            if (!_isGazeTracking)
            {
                return;
            }

            // Gaze is marked stopped and disabled in the capabilities whether or not the device
            // call succeeds.
            EyeXInternalErrorCode result = _eyeTrackerController.Tracker.StopGazeTracking();
            if (result != EyeXInternalErrorCode.Ok)
            {
                this.LogWarning("Eye tracking engine: Stop gaze tracking failed: " + result);
            }
            else
            {
                this.LogInfo("Successfully stopped gaze stream.");
            }

            _isGazeTracking = false;
            SetCapabilityAndNotify(
                new Capability
                {
                    Id = StreamTypeBits.Gaze,
                    Availability = Availability.Available,
                    Enabled = false
                });
        }

        private void StopHeadPoseTracking()
        {
            if (!_isHeadPoseTracking)
            {
                return;
            }

            // As with presence, head pose is marked stopped regardless of the stop result.
            EyeXInternalErrorCode result = _eyeTrackerController.Tracker.StopHeadPoseTracking();
            if (result != EyeXInternalErrorCode.Ok)
            {
                this.LogWarning("Eye tracking engine: Stop head pose stream failed: " + result);
            }
            else
            {
                this.LogInfo("Successfully stopped the head pose stream.");
            }

            _isHeadPoseTracking = false;
        }

        private void SetCapabilityAndNotify(Capability newCap)
        {
            Dictionary<StreamTypeBits, Capability>.ValueCollection valueCollection;
            lock (_capabilityLock)
            {
                // When the new value equals the stored one, no copy is made and no event is
                // raised. The indexer relies on every handled stream id being present, which
                // ResetCapabilities and OnEnterWaitingForDevice both guarantee.
                if (_capabilities[newCap.Id].Equals(newCap))
                {
                    return;
                }

                _capabilities = new Dictionary<StreamTypeBits, Capability>(_capabilities) { [newCap.Id] = newCap };
                // The dictionary is replaced rather than changed in place, so a value collection
                // already handed to handlers is never modified, and a later reset replaces the
                // dictionary without updating this view.
                valueCollection = _capabilities.Values;
            }

            // Listeners are notified on a worker thread, outside the lock.
            Task.Run(() =>
            {
                CapabilitiesChanged.Raise(this, valueCollection);
            });
        }

        private void ResetCapabilities()
        {
            lock (_capabilityLock)
            {
                // Example: a component with HasGaze true and HasPresence false gives Gaze
                // Available but disabled, and Presence NotAvailable and disabled. Gaze always
                // starts disabled until StartGazeTracking succeeds; presence and head pose are
                // enabled exactly when available.
                _capabilities = new Dictionary<StreamTypeBits, Capability>
                {
                    {
                        StreamTypeBits.Gaze, new Capability
                        {
                            Id = StreamTypeBits.Gaze,
                            Availability = _trackerComponent.HasGaze
                                ? Availability.Available
                                : Availability.NotAvailable,
                            Enabled = false
                        }
                    },
                    {

                        StreamTypeBits.Presence, new Capability
                        {
                            Id = StreamTypeBits.Presence,
                            Availability = _trackerComponent.HasPresence
                                ? Availability.Available
                                : Availability.NotAvailable,
                            Enabled = _trackerComponent.HasPresence
                        }
                    },
                    {
                        StreamTypeBits.HeadPose, new Capability
                        {
                            Id = StreamTypeBits.HeadPose,
                            Availability = _trackerComponent.HasHeadPose
                                ? Availability.Available
                                : Availability.NotAvailable,
                            Enabled = _trackerComponent.HasHeadPose
                        }
                    }
                };

                // Notification runs on a worker thread so that listeners cannot block the caller
                // that holds the lock.
                Task.Run(() =>
                {
                    CapabilitiesChanged?.Invoke(this, _capabilities.Values);
                });
            }
        }

        private void Tracker_Notification(object sender, NotificationEventArgs notificationArgs)
        {
            this.LogInfo($"Got notification {notificationArgs.Notification.type}");
            switch (notificationArgs.Notification.type)
            {
                case tobii_notification_type_t.TOBII_NOTIFICATION_TYPE_EXCLUSIVE_MODE_STATE_CHANGED:
                    // Exclusive mode moves the engine into Strobe. Strobe is valid from
                    // Initialize, ConnectToEyeTracker, PreparingForTracking, Tracking, Idle or
                    // Configuring; when leaving Tracking, its exit stops all streams.
                    if (notificationArgs.Notification.value.state == tobii_state_bool_t.TOBII_STATE_BOOL_TRUE)
                    {
                        // exclusive mode is active
                        this.LogInfo("Exclusive mode is active");
                        _strobeIsActive = true;
                        GotoState(EngineState.Strobe);
                    }
                    else
                    {
                        // exclusive mode stopped
                        if (!_strobeIsActive)
                        {
                            this.LogWarning("Strobe stopped signal received when engine not in strobe mode, ignore");
                            break;
                        }

                        _strobeIsActive = false;
                        GotoState(_isConfiguring ? EngineState.Configuring : EngineState.PreparingForTracking);
                    }

                    break;

                case tobii_notification_type_t.TOBII_NOTIFICATION_TYPE_DISPLAY_AREA_CHANGED:
                    // Runs on a worker thread so the notification callback returns quickly. The
                    // new area comes from the notification, and the display id is read from the
                    // device.
                    Task.Run(() =>
                    {
                        DisplayId displayId = _eyeTrackerController.Tracker.GetDisplayId();
                        UpdateTrackingSpace(notificationArgs.Notification.value.display_area.ToParallelogram3(),
                            displayId);
                    });
                    break;

                // The paused state is only logged and does not change the engine state.
                case tobii_notification_type_t.TOBII_NOTIFICATION_TYPE_DEVICE_PAUSED_STATE_CHANGED:
                    this.LogDebug(
                        $"Device is in paused state: {notificationArgs.Notification.value.state}");
                    break;

                // Other notification types are ignored.
                default:
                    return;
            }
        }

        private void DisplayIdReceived(object sender, string displayId)
        {
            this.LogInfo("Display ID callback");
            // The callback returns at once. The worker then reads the device's display area and
            // pairs it with the received id.
            Task.Run(() =>
            {
                this.LogDebug("Display ID callback task begin");
                Parallelogram3 tobiiDisplayArea = _eyeTrackerController.Tracker.GetDisplayArea();
                UpdateTrackingSpace(tobiiDisplayArea, DisplayId.Parse(displayId));
                this.LogDebug("Display ID callback task end");
            });
        }

        private void UpdateTrackingSpace(Parallelogram3 tobiiDisplayArea, DisplayId displayId)
        {
            // Only mounted integrations update the tracking space from the device. Other
            // integration types keep their current tracking space.
            if (_trackerComponent.IntegrationType != EyeTrackerIntegrationType.mounted)
            {
                return;
            }

            var mounting = _eyeTrackerController.Tracker.GetMountingGeometry();
            // The three corners are converted to the streaming domain's vector type in the same
            // top-left, top-right, bottom-left order.
            var displayArea = new Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea.DisplayArea(
                tobiiDisplayArea.TopLeft.ToStreamEngineVector3().ToVector3(),
                tobiiDisplayArea.TopRight.ToStreamEngineVector3().ToVector3(),
                tobiiDisplayArea.BottomLeft.ToStreamEngineVector3().ToVector3());

            // The mounting geometry, display area, display id and tracker URI go to the state
            // manager together, so they describe one consistent tracking space.
            TrackingSpaceUtils.UpdateFromTrackerDisplayArea(
                _stateManager,
                mounting,
                displayArea,
                displayId,
                _eyeTrackerController.Tracker.Uri);
        }

        #endregion OnEnter actions

        #region State handling

        protected override bool StateTransitionIsValid(EngineState @from, EngineState to)
        {
            // After disposal no transition is allowed at all, not even re-entering the current
            // state.
            if (_disposed)
            {
                return false;
            }

            // From state == To state
            if (@from == to)
            {
                // Re-entering the current state is allowed except for the three connection states.
                // Their entry actions request further transitions, so rejecting the re-entry stops
                // them from running over and over.
                switch (to)
                {
                    case EngineState.WaitingForDevice:
                    case EngineState.WaitingForConnection:
                    case EngineState.ConnectToEyeTracker:
                        return false;

                    default:
                        return true;
                }
            }
            
            // From state != To state
            switch (to)
            {
                case EngineState.Initialize:
                    return @from == EngineState.NotInitialized;

                // Any state may fall back to WaitingForDevice. Every failure path uses this.
                case EngineState.WaitingForDevice:
                    return true;

                // Example: from Tracking, RestartEngine's request is allowed. From
                // PreparingForTracking it is not, since that state is missing from this list.
                case EngineState.WaitingForConnection:
                    return @from == EngineState.Initialize ||
                           @from == EngineState.WaitingForDevice ||
                           @from == EngineState.ConnectionError ||
                           @from == EngineState.Strobe ||
                           @from == EngineState.Tracking ||
                           @from == EngineState.Idle ||
                           @from == EngineState.FirmwareUpgrade ||
                           @from == EngineState.Error;
                    
                // Any state except Initialize may move to Error.
                case EngineState.Error:
                    return @from != EngineState.Initialize;
                
                case EngineState.ConnectionError:
                    return @from == EngineState.ConnectToEyeTracker || @from == EngineState.WaitingForConnection;

                case EngineState.ConnectToEyeTracker:
                    return @from == EngineState.Initialize || @from == EngineState.WaitingForConnection;

                // PreparingForTracking is reached after a connect, after exclusive mode ends, or
                // when configuration ends.
                case EngineState.PreparingForTracking:
                    return @from == EngineState.ConnectToEyeTracker ||
                           @from == EngineState.Strobe ||
                           @from == EngineState.Configuring;

                // Example: EnableEyeTracking while Idle moves to Tracking. While Configuring it is
                // rejected; configuration must end first, through PreparingForTracking.
                case EngineState.Tracking:
                    return @from == EngineState.Idle || @from == EngineState.PreparingForTracking;

                case EngineState.Idle:
                    return @from == EngineState.Tracking || @from == EngineState.PreparingForTracking;

                case EngineState.Configuring:
                    return @from == EngineState.Tracking ||
                           @from == EngineState.Strobe ||
                           @from == EngineState.Idle ||
                           @from == EngineState.ConnectToEyeTracker;

                case EngineState.Strobe:
                    return @from == EngineState.Initialize ||
                           @from == EngineState.ConnectToEyeTracker ||
                           @from == EngineState.PreparingForTracking ||
                           @from == EngineState.Tracking ||
                           @from == EngineState.Idle ||
                           @from == EngineState.Configuring;

                // Firmware upgrade may start from any state with a device or a pending device, but
                // not from the error or waiting-for-connection states.
                case EngineState.FirmwareUpgrade:
                    return @from == EngineState.Initialize ||
                           @from == EngineState.WaitingForDevice ||
                           @from == EngineState.ConnectToEyeTracker ||
                           @from == EngineState.PreparingForTracking ||
                           @from == EngineState.Tracking ||
                           @from == EngineState.Idle ||
                           @from == EngineState.Configuring;

                // Any other target, including NotInitialized, is rejected.
                default:
                    return false;
            }
        }

        #endregion State handling
    }
}
