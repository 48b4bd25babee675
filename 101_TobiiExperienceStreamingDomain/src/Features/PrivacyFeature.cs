/*
 * Drives a privacy blur: presence, input and ambient-light streams are combined into a blur
 * stream, and that stream's Blurred and UnBlurred values become blur and unblur requests on the
 * blur manager. The constructor builds the stream graph and attaches the availability endpoint;
 * Start and Stop attach and detach the data endpoints. Every blur and unblur decision runs under
 * one lock and goes through the `_isBlurred` flag. When face id is enabled, a face that is not
 * recognized can veto an unblur, and HID input in that state locks Windows instead. Later face-id
 * updates can complete an unblur that was vetoed earlier.
 */
using System;
using Tobii.Tech.NETCommon.Timing;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Snooze;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Blur;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;
using Logger = Tobii.Experience.Logging.Abstractions.LogExtensions;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Domain.Features
{
    internal class PrivacyFeature : IPrivacyFeature
    {
        /// <summary>
        /// Source streams passed in by the caller; SetupStreams wires them into the aggregated
        /// presence and blur streams.
        /// </summary>
        private readonly IStream<UserSessionData> _userSession;
        private readonly IAvailabilityStream<UserPresenceData> _userPresenceStream;
        private readonly IAvailabilityStream<PresenceData> _presenceStream;
        private readonly IAvailabilityStream<AmbientLightLevelData> _ambientLightLevel;
        private readonly IReadinessStream<FaceIdStateData> _faceIdStateStream;

        /// <summary>
        /// Each endpoint routes published values to the matching handler below; they are attached
        /// in Start and detached in Stop.
        /// </summary>
        private readonly InboundEndpoint<BlurData> _blurStatusEndpoint;
        private readonly InboundEndpoint<AmbientLightLevelData> _ambientLightLevelEndpoint;
        private readonly InboundEndpoint<FaceIdStateData> _faceIdStateEndpoint;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;

        private IAvailabilityStream<BlurData> _blurStatusStream;
        private IHidAndFaceSnoozePredicate _hidSnoozePredicate;

        /// <summary>
        /// Guards `_isBlurred` and `_lastBlurStatus`. Handle(BlurData) takes it and then calls
        /// BlurScreen or UnblurScreen, which take it again; this works because C# monitors are
        /// reentrant.
        /// </summary>
        private readonly object _blurLock = new object();
        private PrivacyFeatureSettings _settings;
        private readonly IPrivacyBlurManager _blurWindowsManager;
        private readonly ILastInputProvider _lastInputProvider;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        private readonly ITimerFactory _timerFactory;
        private readonly IScreenManager _screenManager;
        private readonly ILockWindows _lockWindows;
        
        private readonly AtomicSessionDuration _sessionDuration;

        /// <summary>
        /// Null until a level arrives after Start; only a TooLow status blocks a blur, so null
        /// never blocks.
        /// </summary>
        private AmbientLightLevelData _lastAmbientLightLevelData;
        private FaceIdStatus _lastFaceIdStatus;
        /// <summary>
        /// Last non-Unknown status from the blur stream, recorded even when the matching unblur was
        /// vetoed. The face-id handler uses it to retry that unblur.
        /// </summary>
        private BlurStatus _lastBlurStatus;
        private ISettingsStream<HidStatusStreamSettings> _hidStatusSettingsStream;
        private ISettingsStream<BlurStreamSettings> _blurStreamSettingsStream;
        private HidStream _hidStream;
        private bool _started;
        /// <summary>
        /// Set only after a blur request is issued and cleared after an unblur request; completion
        /// is reported separately through BlurChangeFinished.
        /// </summary>
        private bool _isBlurred;

        /// <summary>
        /// Reflects the composed blur stream, so it is valid only after SetupStreams has run in the
        /// constructor.
        /// </summary>
        public bool Available => _blurStatusStream.Availability.Available;
        public event EventHandler<bool> AvailabilityChanged;
        public event EventHandler<BlurChangeEventArgs> BlurChangeFinished;

        public PrivacyFeature(PrivacyFeatureSettings settings,
            ILastInputProvider lastInputProvider,
            IStream<UserSessionData> userSession,
            IAvailabilityStream<UserPresenceData> userPresenceStream,
            IAvailabilityStream<PresenceData> presenceStream,
            IAvailabilityStream<AmbientLightLevelData> ambientLightLevel,
            IReadinessStream<FaceIdStateData> faceIdStateStream,
            IDisplayRequiredFlag displayRequiredFlag,
            IPrivacyBlurManager blurWindowsManager,
            IScreenManager screenManager,
            ILockWindows lockWindows,
            ITimerFactory timerFactory)
        {
            _settings = settings;
            _lastInputProvider = lastInputProvider;
            _userSession = userSession;
            _userPresenceStream = userPresenceStream;
            _presenceStream = presenceStream;
            _ambientLightLevel = ambientLightLevel;
            _faceIdStateStream = faceIdStateStream;
            _blurWindowsManager = blurWindowsManager;
            _screenManager = screenManager;
            _lockWindows = lockWindows;
            _timerFactory = timerFactory;
            var sessionTimeProvider = timerFactory.TimeProvider;
            _displayRequiredFlag = displayRequiredFlag;

            // Each handler is passed as a delegate, and overload resolution picks the Handle that
            // matches the endpoint's type argument.
            _blurStatusEndpoint = new InboundEndpoint<BlurData>(new DirectInvocationExecutor(), Handle);
            _ambientLightLevelEndpoint = new InboundEndpoint<AmbientLightLevelData>(new DirectInvocationExecutor(), Handle);
            _faceIdStateEndpoint = new InboundEndpoint<FaceIdStateData>(new DirectInvocationExecutor(), Handle);
            _availabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), HandleAvailability);

            _sessionDuration = new AtomicSessionDuration(sessionTimeProvider);
            
            // Runs last because it reads `_settings`, `_timerFactory` and the injected streams
            // assigned above. It also attaches the availability endpoint, so availability changes
            // are handled even before Start.
            SetupStreams();
        }

        public async Task Start()
        {
            // Repeated Start calls are ignored until Stop clears the flag.
            if (_started)
            {
                return;
            }

            _started = true;
            // Resets per-session state: no light level is known yet, and face id begins as
            // Recognized so it cannot veto an unblur before the first face-id update.
            _lastAmbientLightLevelData = null;
            _lastFaceIdStatus = FaceIdStatus.Recognized;
            await _hidSnoozePredicate.Process(_lastFaceIdStatus);
            _sessionDuration.StartNewSession();

            // Subscribes before attaching the blur endpoint, so a blur requested by the first
            // published value still raises BlurChangeFinished.
            _blurWindowsManager.BlurChanged += BlurWindowsManagerOnBlurChanged;
            await _ambientLightLevel.Publisher.Attach(_ambientLightLevelEndpoint);
            await _blurStatusStream.Publisher.Attach(_blurStatusEndpoint);

            if (_settings.FaceIdEnabled)
            {
                await _faceIdStateStream.Publisher.Attach(_faceIdStateEndpoint);
            }
        }

        public async Task Stop()
        {
            // OnHalt is not a related reason, so a face that is not recognized cannot veto this
            // unblur. Stop therefore leaves the screen unblurred, and the unblur is not animated.
            UnblurScreen(false, BlurStateChangedReason.OnHalt, _lastFaceIdStatus);
            _blurStatusStream.Publisher.Detach(_blurStatusEndpoint);
            _ambientLightLevel.Publisher.Detach(_ambientLightLevelEndpoint);
            // Detaches unconditionally, including when face id was never attached because it was
            // disabled.
            _faceIdStateStream.Publisher.Detach(_faceIdStateEndpoint);

            _blurWindowsManager.BlurChanged -= BlurWindowsManagerOnBlurChanged;

            _started = false;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Composes the pipeline from the bottom up. HID status and presence feed an aggregated
        /// presence stream, and that stream, the user session, the settings and the snooze
        /// predicate feed the blur stream. The two SettingsStream objects are kept so UpdateSetting
        /// can push new values into the running graph.
        /// </summary>
        private void SetupStreams()
        {
            _hidStatusSettingsStream = new SettingsStream<HidStatusStreamSettings>(_settings.HidStreamSettings);
            _blurStreamSettingsStream = new SettingsStream<BlurStreamSettings>(_settings.BlurStreamSettings);

            _hidStream = new HidStream(_hidStatusSettingsStream, _lastInputProvider, _timerFactory);

            var aggregatedStream = new AggregatedPresenceStream(
                new PresenceProxyStream(
                    _presenceStream,
                    _userPresenceStream,
                    new DirectInvocationExecutor(),
                    new DirectInvocationExecutor()
                ),
                _hidStream,
                _ambientLightLevel,
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor());

            // Receives the snooze settings from the constructor's settings object; UpdateSetting
            // pushes new stream settings but does not rebuild this predicate.
            _hidSnoozePredicate = new HidSnoozePredicate(_timerFactory, _settings.BlurStreamSettings.Snooze);

            _blurStatusStream = new BlurStream(
                aggregatedStream,
                _userSession,
                _blurStreamSettingsStream,
                _timerFactory,
                _hidSnoozePredicate,
                _displayRequiredFlag);

            _blurStatusStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        private Task HandleAvailability(Availability availability)
        {
            // Reads the stream's own current availability rather than the value passed in. When
            // the stream is unavailable, StreamUnavailable is an unrelated reason, so the screen
            // is unblurred even if face id has not recognized the user.
            if (_blurStatusStream.Availability.Available == false)
            {
                UnblurScreen(true, BlurStateChangedReason.StreamUnavailable, _lastFaceIdStatus);
            }

            AvailabilityChanged?.Invoke(this, availability.Available);

            return Task.CompletedTask;
        }

        private async Task Handle(BlurData blurData)
        {
            lock (_blurLock)
            {
                Logger.LogDebug(this, $"Blur status: {blurData}");
                // Unknown is dropped before `_lastBlurStatus` is written, so it never clears a
                // pending UnBlurred that the face-id handler may retry.
                if (blurData.Status == BlurStatus.Unknown)
                {
                    return;
                }

                if (blurData.Status == BlurStatus.Blurred)
                {
                    BlurScreen();
                }
                else if (blurData.Status == BlurStatus.UnBlurred)
                {
                    // May be vetoed inside UnblurScreen. The status is still recorded below so a
                    // later Recognized face-id update can finish the unblur.
                    UnblurScreen(true, blurData.Reason, _lastFaceIdStatus);
                }

                _lastBlurStatus = blurData.Status;
            }
            
            await Task.CompletedTask;
        }

        public async Task Handle(AmbientLightLevelData ambientLightLevelData)
        {
            Logger.LogDebug(this, $"Ambient light level status: {ambientLightLevelData.Status}");
            // Only stored here; BlurScreen reads it at the next blur request.
            _lastAmbientLightLevelData = ambientLightLevelData;
            await Task.CompletedTask;
        }

        private async Task Handle(FaceIdStateData faceIdStateData)
        {
            _lastFaceIdStatus = faceIdStateData.Status;
            // Handles a vetoed unblur. Example: the blur stream sent UnBlurred while face id was
            // NotRecognized, so the screen stayed blurred. When Recognized arrives, this branch
            // unblurs with DetectedPresence, and the related reason now passes because the status
            // is recognized.
            if (_isBlurred == true && _lastBlurStatus == BlurStatus.UnBlurred && _lastFaceIdStatus == FaceIdStatus.Recognized)
            {
                Logger.LogDebug(this, "Blur status has previously tried to change to unblurred, doing so now.");
                UnblurScreen(true, BlurStateChangedReason.DetectedPresence, _lastFaceIdStatus);
            }
            // Forwards every face-id status to the snooze predicate after any retry, not only
            // Recognized ones.
            await _hidSnoozePredicate.Process(_lastFaceIdStatus);
        }

        private void BlurScreen()
        {
            lock (_blurLock)
            {
                // A repeated Blurred value is a no-op, so the predicate is not restarted and the
                // manager is not asked twice.
                if (_isBlurred)
                {
                    return;
                }

                // Low ambient light cancels the request without setting `_isBlurred`, so the next
                // Blurred value tries again.
                if (_lastAmbientLightLevelData?.Status == AmbientLightLevelStatus.TooLow)
                {
                    Logger.LogDebug(this, "blur screen request aborted, reason: ambient light level too low");
                    return;
                }

                Logger.LogInfo(this, "Requesting Privacy Blur Screen");

                // Snooze tracking starts before the blur request and is stopped again in
                // UnblurScreen, which limits it to blurred periods.
                _hidSnoozePredicate.Start();

                _blurWindowsManager.RequestPrivacyScreenBlur();
                _isBlurred = true;
            }
        }

        private void UnblurScreen(bool animate, BlurStateChangedReason reason, FaceIdStatus status)
        {
            lock (_blurLock)
            {
                if (!_isBlurred)
                {
                    return;
                }

                // The veto applies only to related reasons, meaning anything except OnHalt and
                // StreamUnavailable. What counts as not recognized is decided by IsNotRecognized.
                // A vetoed request leaves `_isBlurred` true.
                if (status.IsNotRecognized() && ReasonIsRelated(reason))
                {
                    Logger.LogDebug(this, "Unblur screen request aborted, reason: Face id did not recognize user");
                    // HID input while a face that is not recognized is present locks Windows and
                    // keeps the blur; any other related reason only logs.
                    if (reason == BlurStateChangedReason.HidInput)
                    {
                        Logger.LogInfo(this, "HidInput received while unrecognized user present, locking windows.");
                        _lockWindows.LockWindows();
                    }
                    return;
                }

                Logger.LogInfo(this, "Requesting Privacy Screen Unblur");

                // The predicate is stopped before the unblur request, mirroring the order in
                // BlurScreen.
                _hidSnoozePredicate.Stop();

                _blurWindowsManager.RequestPrivacyScreenUnblur();
                _isBlurred = false;
            }
        }

        /// <summary>
        /// Returns false only for the halt and stream-unavailable reasons, which must unblur
        /// regardless of face id.
        /// </summary>
        private bool ReasonIsRelated(BlurStateChangedReason reason)
        {
            return reason != BlurStateChangedReason.OnHalt &&
                   reason != BlurStateChangedReason.StreamUnavailable;
        }

        private void BlurWindowsManagerOnBlurChanged(object sender, BlurChangeEventArgs e)
        {
            Logger.LogDebug(this, $"Blur changed: blurred = {e.IsCurrentlyBlurred}");
            // Relays the manager's completion event with this feature as the sender.
            BlurChangeFinished?.Invoke(this, e);
        }

        /// <summary>
        /// Detaches the endpoint attached in SetupStreams; the data endpoints are detached by Stop,
        /// not here.
        /// </summary>
        public void Dispose()
        {
            _blurStatusStream.AvailabilityPublisher.Detach(_availabilityEndpoint);
            _hidSnoozePredicate?.Dispose();
        }

        public async Task UpdateSetting(PrivacyFeatureSettings settings)
        {
            // Copies the caller's settings so later changes to the caller's object cannot alter
            // `_settings`. An equal copy returns early and pushes nothing downstream.
            settings = new PrivacyFeatureSettings(settings);
            if (_settings.Equals(settings))
            {
                return;
            }

            _settings = settings;

            // HID settings are pushed before blur settings; both await their stream updates.
            await _hidStatusSettingsStream.Update(_settings.HidStreamSettings);
            await _blurStreamSettingsStream.Update(_settings.BlurStreamSettings);

            Logger.LogDebug(this, $"FaceIdStream: {_settings.FaceIdEnabled}");
            // Enabling face id while stopped does not attach here; Start attaches it later if the
            // flag is still set.
            if (_started && _settings.FaceIdEnabled)
            {
                await _faceIdStateStream.Publisher.Attach(_faceIdStateEndpoint);
            }
            else
            {
                _faceIdStateStream.Publisher.Detach(_faceIdStateEndpoint);
                // With face id off or the feature stopped, the status falls back to Recognized, so
                // stale face-id state cannot veto later unblurs. The predicate is told the same.
                _lastFaceIdStatus = FaceIdStatus.Recognized;
                await _hidSnoozePredicate.Process(_lastFaceIdStatus);
            }
        }

        public async Task Snooze(TimeSpan snoozeDuration)
        {
            await _hidSnoozePredicate.Snooze(snoozeDuration);
        }
    }

    public class PrivacyFeatureSettings : IEquatable<PrivacyFeatureSettings>
    {
        public PrivacyFeatureSettings()
        {
        }

        /// <summary>
        /// Builds new nested settings objects from the source's nested settings, so the copy does
        /// not share them with the source.
        /// </summary>
        public PrivacyFeatureSettings(PrivacyFeatureSettings fromSettings)
        {
            PrivacyMode = fromSettings.PrivacyMode;
            BlurStreamSettings = new BlurStreamSettings(fromSettings.BlurStreamSettings);
            HidStreamSettings = new HidStatusStreamSettings(fromSettings.HidStreamSettings);
            BlurAnimationDuration = fromSettings.BlurAnimationDuration;
            UnblurAnimationDuration = fromSettings.UnblurAnimationDuration;
            FaceIdEnabled = fromSettings.FaceIdEnabled;
        }

        internal PrivacyMode PrivacyMode { get; set; }
        public BlurStreamSettings BlurStreamSettings { get; set; } = new BlurStreamSettings();
        internal HidStatusStreamSettings HidStreamSettings { get; set; } = new HidStatusStreamSettings();
        /// <summary>
        /// Defaults: 250 ms for the blur animation and 100 ms for the unblur animation.
        /// </summary>
        internal TimeSpan BlurAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(250);
        internal TimeSpan UnblurAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(100);

        public bool FaceIdEnabled { get; set; }

        public bool Equals(PrivacyFeatureSettings other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Compares all six settings, with the nested settings using their own Equals.
            return BlurStreamSettings.Equals(other.BlurStreamSettings) &&
                   HidStreamSettings.Equals(other.HidStreamSettings) &&
                   BlurAnimationDuration.Equals(other.BlurAnimationDuration) &&
                   UnblurAnimationDuration.Equals(other.UnblurAnimationDuration) &&
                   PrivacyMode.Equals(other.PrivacyMode) &&
                   FaceIdEnabled.Equals(other.FaceIdEnabled);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() != GetType())
                return false;
            return Equals((PrivacyFeatureSettings) obj);
        }

        public override int GetHashCode()
        {
            // Hashes every member except BlurStreamSettings. Objects that are equal by Equals
            // still get equal hashes, because the hash uses a subset of the compared values.
            return (HidStreamSettings, BlurAnimationDuration, UnblurAnimationDuration, PrivacyMode.GetHashCode(),
                FaceIdEnabled).GetHashCode();
        }
    }
    
    public class SnoozeSettings : IEquatable<SnoozeSettings>
    {
        public SnoozeSettings()
        {
        }

        public SnoozeSettings(SnoozeSettings fromSettings)
        {
            SnoozeTimeout = fromSettings.SnoozeTimeout;
            SnoozeDuration = fromSettings.SnoozeDuration;
        }

        /// <summary>
        /// Defaults: a 5-second SnoozeTimeout and a 5 × 60 = 300-second (5-minute) SnoozeDuration.
        /// </summary>
        public TimeSpan SnoozeTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan SnoozeDuration { get; set; } = TimeSpan.FromSeconds(5 * 60);
        
        public bool Equals(SnoozeSettings other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Two snooze settings are equal only when both durations match exactly.
            return SnoozeTimeout.Equals(other.SnoozeTimeout) && SnoozeDuration.Equals(other.SnoozeDuration);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((SnoozeSettings) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two values that Equals compares.
            return (SnoozeTimeout, SnoozeDuration).GetHashCode();
        }
    }
}
