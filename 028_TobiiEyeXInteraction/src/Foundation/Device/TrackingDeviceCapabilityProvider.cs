/*
 * Tracks which tracking-device capabilities are available and enabled. It folds per-stream
 * capability states from the stream manager and the separate gaze availability and gaze enabled
 * observers into raw bit masks, under one lock. Each update recomputes the published masks by
 * applying the nullable emulation overrides from settings, and raises the matching event only when
 * the result differs. The union of raw available masks is kept as the highest-ever value, written
 * to PersistentSettings, and read again whenever settings update. The constructor attaches to
 * every source, then replays their current state, then checks once whether Face ID re-enrollment
 * is needed.
 */
namespace Tobii.EyeX.Interaction.Foundation.Device
{
    using Extensions;
    using ExperienceAppCommunication.Notifications;
    using NotificationType = Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications.NotificationType;
    using JetBrains.Annotations;
    using Settings;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
    using States;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using Tobii.Experience.Logging.Abstractions;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Settings.Framework;
    using Tech.NETCommon.TrackingDevice.API;

    public class TrackingDeviceCapabilityProvider : ITrackingDeviceCapabilityProvider
    {
        /// <summary>
        /// Filled in the constructor, one entry per supported stream type, and kept so
        /// ForceRefreshCapabilities can replay each capability's current State.
        /// </summary>
        private readonly IList<IStreamCapability> _streamCapabilities = new List<IStreamCapability>();
        /// <summary>
        /// Serializes the stream and gaze observer callbacks that edit the raw masks. Events raised
        /// from those paths fire while this lock is held, so subscribers run inside it.
        /// </summary>
        private readonly object _capabilityChangedLock = new object();
        private readonly IExtendedSettings _settings;
        private readonly IFaceIdEnrollmentHandler _faceIdEnrollmentHandler;
        private readonly IGazeTrackingCapabilityEnabledObserver _gazeTrackingCapabilityEnabledObserver;
        private readonly IGazeTrackingCapabilityAvailabilityObserver _gazeTrackingCapabilityAvailabilityObserver;
        private readonly IEnrollmentStatusChangedObserver _enrollmentStatusChangedObserver;
        /// <summary>
        /// Union of raw available masks seen so far, mirrored to
        /// PersistentSettings.LatestDeviceCapabilities as an int. Its setter never accepts None.
        /// </summary>
        private DeviceCapability _highestEverConnectedDeviceCapability;
        /// <summary>
        /// Raw availability bits as reported by the streams and the gaze availability observer,
        /// before any emulation override is applied.
        /// </summary>
        private DeviceCapability _latestAvailableDeviceCapability;
        /// <summary>
        /// Raw enabled bits from the streams and the gaze enabled observer, before emulation
        /// overrides. Updated independently of the available mask.
        /// </summary>
        private DeviceCapability _latestEnabledDeviceCapability;
        /// <summary>
        /// Published values after emulation overrides. Change them only through the property
        /// setters so the change events fire.
        /// </summary>
        private DeviceCapability _availableDeviceCapability;
        private DeviceCapability _enabledDeviceCapability;

        /// <summary>
        /// Streams whose capability state is watched. Each entry must be handled by
        /// CapabilityForStreamType, otherwise its updates throw and are dropped by the catch in the
        /// change handler. Gaze is not listed because it comes from the two gaze observers instead.
        /// </summary>
        private readonly List<StreamType> _supportedStreamTypes = new List<StreamType>
        {
            StreamType.UserPresence,
            StreamType.Presence,
            StreamType.HeadPose,
            StreamType.LowFreqHeadPosition,
            StreamType.LowFreqHeadRotation,
            StreamType.FaceIdState,
            StreamType.MultiFace,
            StreamType.AmbientLightLevel,
            StreamType.SecondaryCameraImage,
            StreamType.FacialLandmarks
        };

        /// <summary>
        /// Order matters here. The persisted highest-ever value is loaded first and every source is
        /// attached. Only then does ForceRefreshCapabilities replay current states, so values that
        /// existed before subscription are not missed.
        /// </summary>
        public TrackingDeviceCapabilityProvider(
            IStreamManager streamManager, 
            IExtendedSettings settings,
            IGazeTrackingCapabilityEnabledObserver gazeTrackingCapabilityEnabledObserver,
            IGazeTrackingCapabilityAvailabilityObserver gazeTrackingCapabilityAvailabilityObserver,
            INotificationLauncher notificationLauncher,
            IFaceIdEnrollmentHandler faceIdEnrollmentHandler,
            IEnrollmentStatusChangedObserver enrollmentStatusChangedObserver)
        {
            _settings = settings;
            _faceIdEnrollmentHandler = faceIdEnrollmentHandler;
            _latestEnabledDeviceCapability = DeviceCapability.None;;
            _settings.SettingsUpdated += SettingsOnSettingsUpdated;
            // Loads the persisted highest-ever mask. A stored value equal to None is ignored by
            // the setter, leaving the field at its default.
            ReadLatestDeviceTypeFromSettings();

            foreach (var streamType in _supportedStreamTypes)
            {
                var capability = streamManager.GetCapability(streamType);
                // The handler is attached before the capability is stored, so
                // ForceRefreshCapabilities later replays states for exactly the subscribed
                // capabilities.
                capability.CapabilityChanged += TrackingDeviceCapabilityProvider_CapabilityChanged;
                _streamCapabilities.Add(capability);
            }

            _gazeTrackingCapabilityEnabledObserver = gazeTrackingCapabilityEnabledObserver;

            _gazeTrackingCapabilityEnabledObserver.Changed += OnGazeTrackingCapabilityEnabledChanged;

            _gazeTrackingCapabilityAvailabilityObserver = gazeTrackingCapabilityAvailabilityObserver;

            _gazeTrackingCapabilityAvailabilityObserver.Changed += OnGazeTrackingCapabilityAvailabilityChanged;

            _enrollmentStatusChangedObserver = enrollmentStatusChangedObserver;
            _enrollmentStatusChangedObserver.EnrollmentStatusUpdated += EnrollmentStatusUpdated;

            // Each emulation setting re-runs only the recompute it affects: Has* overrides feed
            // the available mask and *Enabled overrides feed the enabled mask. The raw masks are
            // left untouched by these callbacks.
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityUserPresence, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityUserPresenceEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityPresence, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityPresenceEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityGaze, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityGazeEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityFaceId, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityFaceIdEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityLowFrequencyHeadPosition, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityLowFrequencyHeadPositionEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityLowFrequencyHeadRotation, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityLowFrequencyHeadRotationEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityHeadPosition, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityHeadPositionEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityMultipleFaces, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityMultipleFacesEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityAmbientLightLevel, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityAmbientLightLevelEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilitySecondaryCameraImage, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilitySecondaryCameraImageEnabled, UpdateCurrentDeviceEnabled);
            settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityFacialLandmarks, UpdateCurrentDeviceCapability);
            settings.RegisterForChangeOf(x => x.Emulation.Device.CapabilityFacialLandmarksEnabled, UpdateCurrentDeviceEnabled);

            // Replays the current state of every source now that all handlers are attached.
            ForceRefreshCapabilities();

            // The launcher is used only here. It is captured by the local handler rather than
            // stored in a field.
            CheckReEnrollmentStatus(notificationLauncher);
        }

        [UsedImplicitly]
        private void TrackingDeviceCapabilityProvider_CapabilityChanged(object sender, CapabilityState state)
        {
            // The cast requires sender to be an IStreamCapability; ForceRefreshCapabilities passes
            // the capability itself for this reason.
            var capability = (IStreamCapability) sender;

            lock (_capabilityChangedLock)
            {
                try
                {
                    // An unmapped stream type throws ArgumentOutOfRangeException, caught below, so
                    // neither mask changes for it.
                    var deviceCapability = CapabilityForStreamType(capability.StreamType);

                    // Example: AvailableButNotReadyToUse gives available true and enabled false;
                    // ReadyToUse gives both true; any other state clears the bit in both masks.
                    var deviceCapabilityAvailable = state == CapabilityState.AvailableButNotReadyToUse ||
                        state == CapabilityState.ReadyToUse;
                    var enabled = state == CapabilityState.ReadyToUse;

                    this.LogDebug(
                        $"Capability availability for {deviceCapability} was changed to {deviceCapabilityAvailable} (enabled: {enabled})");

                    // Availability is updated before enabled, so AvailableCapabilityChanged fires
                    // ahead of EnabledCapabilityChanged for one state change.
                    UpdateAvailableCapability(deviceCapability, deviceCapabilityAvailable);
                    UpdateEnabledCapability(deviceCapability, enabled);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// The available and enabled events pass null as EventArgs, and the highest-ever event
        /// passes EventArgs.Empty, so subscribers should not read the arguments.
        /// </summary>
        public event EventHandler AvailableCapabilityChanged;
        public event EventHandler EnabledCapabilityChanged;
        public event EventHandler HighestEverCapabilityChanged;

        public DeviceCapability AvailableDeviceCapability
        {
            get => _availableDeviceCapability;
            // An unchanged value returns early, so repeated identical updates raise no event.
            private set
            {
                if (value == _availableDeviceCapability)
                {
                    return;
                }

                _availableDeviceCapability = value;

                AvailableCapabilityChanged?.Invoke(this, null);
            }
        }

        public DeviceCapability EnabledDeviceCapability
        {
            get => _enabledDeviceCapability;
            // Same early return as AvailableDeviceCapability: the event fires only on a real
            // change.
            private set
            {
                if (value == _enabledDeviceCapability)
                {
                    return;
                }

                _enabledDeviceCapability = value;
                
                EnabledCapabilityChanged?.Invoke(this, null);
            }
        }

        public DeviceCapability HighestEverConnectedDeviceCapability
        {
            get => _highestEverConnectedDeviceCapability;
            private set
            {
                if (value == _highestEverConnectedDeviceCapability)
                {
                    return;
                }

                // Ignoring None means an empty mask or a stored None never clears the recorded
                // value.
                if (value == DeviceCapability.None)
                {
                    return;
                }

                _highestEverConnectedDeviceCapability = value;
                // Each accepted change is persisted at once. When the value came from reading
                // settings, this writes the same number back.
                _settings.PersistentSettings.LatestDeviceCapabilities = (int) _highestEverConnectedDeviceCapability;
                
                HighestEverCapabilityChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        private void OnGazeTrackingCapabilityAvailabilityChanged(object sender, EngineStateValue<Availability> e)
        {
            // Feeds gaze availability into the same locked path used for stream availability, as
            // the GazeTracking bit.
            HandleAvailableCapabilityChanged(e, DeviceCapability.GazeTracking);
        }

        private void OnGazeTrackingCapabilityEnabledChanged(object sender, EngineStateValue<bool> e)
        {
            // Feeds the gaze enabled flag into the locked enabled path as the GazeTracking bit.
            HandleEnabledCapabilityChanged(e, DeviceCapability.GazeTracking);
        }

        /// <summary>
        /// GazePoint is mapped even though it is not in the supported stream list. Every other case
        /// matches one listed stream.
        /// </summary>
        private DeviceCapability CapabilityForStreamType(StreamType streamType)
        {
            switch (streamType)
            {
                case StreamType.FaceIdState:
                    return DeviceCapability.FaceId;
                case StreamType.UserPresence:
                    return DeviceCapability.UserPresence;
                case StreamType.Presence:
                    return DeviceCapability.Presence;
                case StreamType.HeadPose:
                    return DeviceCapability.HeadPose;
                case StreamType.GazePoint:
                    return DeviceCapability.GazeTracking;
                case StreamType.LowFreqHeadPosition:
                    return DeviceCapability.LowFrequencyHeadPosition;
                case StreamType.LowFreqHeadRotation:
                    return DeviceCapability.LowFrequencyHeadRotation;
                case StreamType.MultiFace:
                    return DeviceCapability.MultipleFaces;
                case StreamType.AmbientLightLevel:
                    return DeviceCapability.AmbientLightLevel;
                case StreamType.SecondaryCameraImage:
                    return DeviceCapability.SecondaryCameraImage;
                case StreamType.FacialLandmarks:
                    return DeviceCapability.FacialLandmarks;
                default:
                    throw new ArgumentOutOfRangeException(
                        $"CapabilityForStreamType stream type {streamType} is not handled.");
            }
        }

        private void HandleAvailableCapabilityChanged(EngineStateValue<Availability> e, DeviceCapability deviceCapability)
        {
            lock (_capabilityChangedLock)
            {
                // Invalid engine values are ignored, so the previous GazeTracking bit stays as it
                // was.
                if (!e.IsValid())
                {
                    return;
                }

                // Only Availability.Available sets the bit; any other Availability value clears
                // it.
                UpdateAvailableCapability(deviceCapability, e.Value == Availability.Available);
            }
        }

        /// <summary>
        /// Callers hold _capabilityChangedLock. Example: with raw mask Presence, FaceId available
        /// gives Presence|FaceId; FaceId unavailable then gives Presence again.
        /// </summary>
        private void UpdateAvailableCapability(DeviceCapability deviceCapability, bool isAvailable)
        {
            if (isAvailable)
            {
                _latestAvailableDeviceCapability |= deviceCapability;
            }
            else
            {
                _latestAvailableDeviceCapability &= ~deviceCapability;
            }
            
            this.LogDebug($"Capability availability for {deviceCapability} was changed to {isAvailable}");

            // Runs on every update even when the bit did not change; the equality checks
            // downstream keep events from repeating.
            UpdateCurrentDeviceCapability();
        }
        
        private void HandleEnabledCapabilityChanged(EngineStateValue<bool> e, DeviceCapability deviceCapability)
        {
            lock (_capabilityChangedLock)
            {
                // As with availability, an invalid value leaves the enabled bit unchanged.
                if (!e.IsValid())
                {
                    return;
                }

                UpdateEnabledCapability(deviceCapability, e.Value);
            }
        }

        /// <summary>
        /// Same set-or-clear pattern as UpdateAvailableCapability, applied to the raw enabled mask,
        /// then recomputes the published enabled value.
        /// </summary>
        private void UpdateEnabledCapability(DeviceCapability deviceCapability, bool isEnabled)
        {
            if (isEnabled)
            {
                _latestEnabledDeviceCapability |= deviceCapability;
            }
            else
            {
                _latestEnabledDeviceCapability &= ~deviceCapability;
            }

            this.LogDebug($"Capability enabled for {deviceCapability} was changed to {isEnabled}");

            UpdateCurrentDeviceEnabled();
        }

        [UsedImplicitly]
        private Task SettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            ReadLatestDeviceTypeFromSettings();
            return Task.CompletedTask;
        }

        private void ReadLatestDeviceTypeFromSettings()
        {
            // The stored int is cast straight to the enum with no range check.
            HighestEverConnectedDeviceCapability =
                (DeviceCapability)_settings.PersistentSettings.LatestDeviceCapabilities;
        }

        private void UpdateCurrentDeviceEnabled()
        {
            // Emulation overrides are applied on top of the raw enabled mask each time, so
            // clearing an override restores the hardware bit.
            var newEnabledDeviceCapability = CorrectEnabledCapabilityWithEmulation(_latestEnabledDeviceCapability);

            if (newEnabledDeviceCapability == EnabledDeviceCapability)
            {
                return;
            }

            EnabledDeviceCapability = newEnabledDeviceCapability;
        }

        private void UpdateCurrentDeviceCapability()
        {
            var newDeviceCapability = CorrectAvailableCapabilityWithEmulation(_latestAvailableDeviceCapability);

            if (newDeviceCapability == AvailableDeviceCapability)
            {
                return;
            }

            // The published value is set first, so AvailableCapabilityChanged fires before any
            // highest-ever change.
            AvailableDeviceCapability = newDeviceCapability;
            // Uses the raw mask, so bits forced on only by emulation never reach the highest-ever
            // value. It grows only when the published mask actually changed. Example: highest
            // FaceId and raw Presence|FaceId gives Presence|FaceId, which is persisted.
            HighestEverConnectedDeviceCapability |= _latestAvailableDeviceCapability;
        }

        /// <summary>
        /// Starts from the raw mask and applies each nullable Has* override: null keeps the
        /// hardware bit, true forces it on, false forces it off. Example: raw Presence|GazeTracking
        /// with HasCapabilityGaze false, HasCapabilityFaceId true and the rest null gives
        /// Presence|FaceId.
        /// </summary>
        private DeviceCapability CorrectAvailableCapabilityWithEmulation(DeviceCapability availableDeviceCapability)
        {
            if (_settings.Emulation.Device.HasCapabilityUserPresence.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityUserPresence.Value
                    ? availableDeviceCapability | DeviceCapability.UserPresence
                    : availableDeviceCapability & ~DeviceCapability.UserPresence;
            }

            if (_settings.Emulation.Device.HasCapabilityPresence.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityPresence.Value
                    ? availableDeviceCapability | DeviceCapability.Presence
                    : availableDeviceCapability & ~DeviceCapability.Presence;
            }

            if (_settings.Emulation.Device.HasCapabilityGaze.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityGaze.Value
                    ? availableDeviceCapability | DeviceCapability.GazeTracking
                    : availableDeviceCapability & ~DeviceCapability.GazeTracking;
            }

            if (_settings.Emulation.Device.HasCapabilityFaceId.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityFaceId.Value
                    ? availableDeviceCapability | DeviceCapability.FaceId
                    : availableDeviceCapability & ~DeviceCapability.FaceId;
            }

            if (_settings.Emulation.Device.HasCapabilityLowFrequencyHeadPosition.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityLowFrequencyHeadPosition.Value
                    ? availableDeviceCapability | DeviceCapability.LowFrequencyHeadPosition
                    : availableDeviceCapability & ~DeviceCapability.LowFrequencyHeadPosition;
            }

            if (_settings.Emulation.Device.HasCapabilityLowFrequencyHeadRotation.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityLowFrequencyHeadRotation.Value
                    ? availableDeviceCapability | DeviceCapability.LowFrequencyHeadRotation
                    : availableDeviceCapability & ~DeviceCapability.LowFrequencyHeadRotation;
            }

            // No supported stream maps to HeadPosition, so this bit reaches the available mask
            // only through this override.
            if (_settings.Emulation.Device.HasCapabilityHeadPosition.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityHeadPosition.Value
                    ? availableDeviceCapability | DeviceCapability.HeadPosition
                    : availableDeviceCapability & ~DeviceCapability.HeadPosition;
            }

            if (_settings.Emulation.Device.HasCapabilityMultipleFaces.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityMultipleFaces.Value
                    ? availableDeviceCapability | DeviceCapability.MultipleFaces
                    : availableDeviceCapability & ~DeviceCapability.MultipleFaces;
            }

            if (_settings.Emulation.Device.HasCapabilityAmbientLightLevel.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityAmbientLightLevel.Value
                    ? availableDeviceCapability | DeviceCapability.AmbientLightLevel
                    : availableDeviceCapability & ~DeviceCapability.AmbientLightLevel;
            }

            if (_settings.Emulation.Device.HasCapabilitySecondaryCameraImage.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilitySecondaryCameraImage.Value
                    ? availableDeviceCapability | DeviceCapability.SecondaryCameraImage
                    : availableDeviceCapability & ~DeviceCapability.SecondaryCameraImage;
            }

            if (_settings.Emulation.Device.HasCapabilityFacialLandmarks.HasValue)
            {
                availableDeviceCapability = _settings.Emulation.Device.HasCapabilityFacialLandmarks.Value
                    ? availableDeviceCapability | DeviceCapability.FacialLandmarks
                    : availableDeviceCapability & ~DeviceCapability.FacialLandmarks;
            }

            return availableDeviceCapability;
        }

        /// <summary>
        /// Mirrors the availability correction using the *Enabled settings. The result is not
        /// restricted to the available mask, so emulation can enable a capability that is not
        /// available.
        /// </summary>
        private DeviceCapability CorrectEnabledCapabilityWithEmulation(DeviceCapability enabledDeviceCapability)
        {
            if (_settings.Emulation.Device.CapabilityUserPresenceEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityUserPresenceEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.UserPresence
                    : enabledDeviceCapability & ~DeviceCapability.UserPresence;
            }

            if (_settings.Emulation.Device.CapabilityPresenceEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityPresenceEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.Presence
                    : enabledDeviceCapability & ~DeviceCapability.Presence;
            }

            if (_settings.Emulation.Device.CapabilityGazeEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityGazeEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.GazeTracking
                    : enabledDeviceCapability & ~DeviceCapability.GazeTracking;
            }

            if (_settings.Emulation.Device.CapabilityFaceIdEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityFaceIdEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.FaceId
                    : enabledDeviceCapability & ~DeviceCapability.FaceId;
            }

            if (_settings.Emulation.Device.CapabilityLowFrequencyHeadPositionEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityLowFrequencyHeadPositionEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.LowFrequencyHeadPosition
                    : enabledDeviceCapability & ~DeviceCapability.LowFrequencyHeadPosition;
            }

            if (_settings.Emulation.Device.CapabilityLowFrequencyHeadRotationEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityLowFrequencyHeadRotationEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.LowFrequencyHeadRotation
                    : enabledDeviceCapability & ~DeviceCapability.LowFrequencyHeadRotation;
            }

            if (_settings.Emulation.Device.CapabilityHeadPositionEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityHeadPositionEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.HeadPosition
                    : enabledDeviceCapability & ~DeviceCapability.HeadPosition;
            }

            if (_settings.Emulation.Device.CapabilityMultipleFacesEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityMultipleFacesEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.MultipleFaces
                    : enabledDeviceCapability & ~DeviceCapability.MultipleFaces;
            }

            if (_settings.Emulation.Device.CapabilityAmbientLightLevelEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityAmbientLightLevelEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.AmbientLightLevel
                    : enabledDeviceCapability & ~DeviceCapability.AmbientLightLevel;
            }

            if (_settings.Emulation.Device.CapabilitySecondaryCameraImageEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilitySecondaryCameraImageEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.SecondaryCameraImage
                    : enabledDeviceCapability & ~DeviceCapability.SecondaryCameraImage;
            }

            if (_settings.Emulation.Device.CapabilityFacialLandmarksEnabled.HasValue)
            {
                enabledDeviceCapability = _settings.Emulation.Device.CapabilityFacialLandmarksEnabled.Value
                    ? enabledDeviceCapability | DeviceCapability.FacialLandmarks
                    : enabledDeviceCapability & ~DeviceCapability.FacialLandmarks;
            }

            return enabledDeviceCapability;
        }

        private void ForceRefreshCapabilities()
        {
            foreach (var streamCapability in _streamCapabilities)
            {
                // Passes the capability itself as sender, because the handler casts sender to
                // IStreamCapability.
                TrackingDeviceCapabilityProvider_CapabilityChanged(streamCapability, streamCapability.State);
            }

            // Gaze enabled is replayed before gaze availability. The sender passed here is not
            // read by either handler.
            OnGazeTrackingCapabilityEnabledChanged(this, _gazeTrackingCapabilityEnabledObserver.CurrentValue);
            OnGazeTrackingCapabilityAvailabilityChanged(this, _gazeTrackingCapabilityAvailabilityObserver.CurrentValue);
        }

        private void EnrollmentStatusUpdated(object sender, EventArgs e)
        {
            // Only forwards the notice; the enrollment handler refreshes its own status.
            _faceIdEnrollmentHandler.RefreshEnrollmentStatus();
        }

        private void CheckReEnrollmentStatus(INotificationLauncher notificationLauncher)
        {
            // Runs both immediately and on each EnrolledChanged. The decision rests only on the
            // handler's ReEnrollmentNeeded.
            void CheckIfReEnrollmentIsNeeded(object sender, bool enrolled)
            {
                if (_faceIdEnrollmentHandler.ReEnrollmentNeeded)
                {
                    // Detaches itself the first time re-enrollment is needed, so later
                    // EnrolledChanged events no longer repeat the blur change and notification.
                    // Removal works because the same local function and closure give an equal
                    // delegate.
                    _faceIdEnrollmentHandler.EnrolledChanged -= CheckIfReEnrollmentIsNeeded;
                    // Face ID screen blurring is switched off in settings before the user is
                    // notified.
                    _settings.Security.BlurScreen.FaceId.Enabled = false;

                    notificationLauncher.ShowNotification(NotificationType.FaceIDEnrollmentNeeded);
                }
            }

            // Attaching before the immediate check means a change right after the check still
            // reaches the handler.
            _faceIdEnrollmentHandler.EnrolledChanged += CheckIfReEnrollmentIsNeeded;
            CheckIfReEnrollmentIsNeeded(_faceIdEnrollmentHandler, _faceIdEnrollmentHandler.Enrolled);
        }
    }
}
