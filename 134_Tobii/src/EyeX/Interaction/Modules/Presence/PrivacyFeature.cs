/*
 * Drives the privacy blur by turning aggregated presence reports into calls on a
 * PrivacyBlurStateManager, whose events come back here to blur or unblur the screen, lock Windows,
 * show the unknown-face alert or request a snooze. Presence, face-id, session-lock and
 * session-ending notifications are not applied directly; each is wrapped in an action added to the
 * action queue, so the state manager receives them in queue order. OnRun and OnHalt, together with
 * the snooze hooks, build and stop the presence aggregator and add or remove the event
 * subscriptions. Each requested blur, each unblur and each halt starts a new session duration and
 * records the seconds of the previous one as a statistic.
 */
using System;
using System.Linq;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using static Tobii.EyeX.Interaction.Settings.Configuration.Presence.HighPrivacyModeSettings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class PrivacyFeature :
        RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods.ISessionWatcher _sessionWatcher;
        private readonly IPrivacyBlurManager _blurWindowsManager;
        private readonly IFaceIdFeature _faceIdFeature;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IStreamManager _streamManager;
        private readonly PrivacyBlurStateManager _blurStateManager;
        private readonly IAvailabilityControllerExtensionsWrapper _availabilityController;
        private readonly ITimeProvider _timeProvider;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IActionQueue _actionQueue;
        /// <summary>
        /// StartNewSession is called by OnRun to set the starting point, and its returned span is
        /// what the blur, unblur and disabled statistics record.
        /// </summary>
        private readonly AtomicSessionDuration _sessionDuration;
        /// <summary>
        /// Guards creating the face-id subscription and attaching or detaching its handler, which
        /// blur and unblur can reach from different callers.
        /// </summary>
        private readonly object _faceIdSubscriptionLock = new object();
        private readonly object _statisticsLock = new object();
        private readonly IPrivacyPresenceStreamSelector _presenceStreamSelector;
        private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
        /// <summary>
        /// True only while this class itself switched dimming on for Extreme high privacy mode, so
        /// dimming is switched back off only in that case and a dim setting the user chose is left
        /// alone.
        /// </summary>
        private bool _autoEnableDimFeature;
        /// <summary>
        /// Time at which the current absence was first noticed; null means no absence is being
        /// timed. It lets a later HID absence report get only the part of the blur timeout that has
        /// not yet passed.
        /// </summary>
        private MonotonicTimestamp? _lastAbsenceTimestamp;
        private IFaceIdStateSubscription _faceIdStateSubscription;
        private IPresenceAggregator _presenceAggregator;
        /// <summary>
        /// The presence timeout applies only on a Lens-capable device when Portable high privacy
        /// mode is on, or when more than one screen is tracked and Standard mode is on (the
        /// &amp;&amp; binds tighter than ||). Example: a Lens device, two screens and Standard mode
        /// gives BlurScreenPresenceTimeout; the same device with one screen gives
        /// BlurScreenTimeout. Both settings are read as seconds.
        /// </summary>
        private TimeSpan ComputeBlurTimeout()
        {
            if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.Lens))
                if (
                    IsHighPrivacyMode(HighPrivacyMode.Portable) ||
                    _eyeTrackingScreenProvider.Current.Screens.Count() > 1 &&
                    IsHighPrivacyMode(HighPrivacyMode.Standard)
                )
                    return TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenPresenceTimeout);
            return TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenTimeout);
        }

        /// <summary>
        /// Only stores dependencies and wires the state manager; nothing is started or subscribed
        /// outside this object until OnRun.
        /// </summary>
        public PrivacyFeature(
            IUserSettings userSettings,
            Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods.ISessionWatcher sessionWatcher,
            Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods.IDisplayRequiredFlag displayRequiredFlag,
            IPrivacyBlurManager blurWindowsManager,
            IMonitorPowerController monitorPowerController,
            IFaceIdFeature faceIdFeature,
            IStatisticsRecorder statisticsRecorder,
            IStreamManager streamManager,
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            ITimerFactory timerFactory,
            IAvailabilityControllerExtensionsWrapper availabilityController,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IActionQueue actionQueue,
            ISnoozeHandler snoozeHandler,
            IPrivacyPresenceStreamSelector presenceStreamSelector,
            IPresenceAggregatorFactory presenceAggregatorFactory
        )
            : base(snoozeHandler)
        {
            _userSettings = userSettings;
            _sessionWatcher = sessionWatcher;
            _blurWindowsManager = blurWindowsManager;
            _monitorPowerController = monitorPowerController;
            _faceIdFeature = faceIdFeature;
            _presenceStreamSelector = presenceStreamSelector;
            _presenceAggregatorFactory = presenceAggregatorFactory;
            _statisticsRecorder = statisticsRecorder;
            _streamManager = streamManager;
            _availabilityController = availabilityController;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            // The same time provider feeds the session duration and the absence timestamps, so
            // their spans are comparable.
            _timeProvider = timerFactory.TimeProvider;
            _actionQueue = actionQueue;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _sessionDuration = new AtomicSessionDuration(_timeProvider);
            // The state manager gets the blur settings, face id, timers, the shared action queue
            // and the display-required flag, and decides on its own when to raise the events wired
            // below.
            _blurStateManager = new PrivacyBlurStateManager(_userSettings.Security.BlurScreen, _faceIdFeature,
                timerFactory, _actionQueue, displayRequiredFlag);
            // Blur maps to BlurScreen, both unblur events map to UnblurScreen with their reason,
            // and the rest map to locking, the alert, a snooze request and an aborted-blur
            // statistic.
            _blurStateManager.Blur += Blur;
            _blurStateManager.FastUnBlur += FastUnBlur;
            _blurStateManager.SmoothUnBlur += SmoothUnBlur;
            _blurStateManager.LockSession += LockSession;
            _blurStateManager.DisplayUnknownFaceAlert += DisplayUnknownFaceAlert;
            _blurStateManager.SnoozeRequested += SnoozeRequested;
            _blurStateManager.BlurDelayed += BlurDelayed;
        }

        protected override string FeatureName => "Privacy";

        protected override void OnRun()
        {
            // The queue is initialised before anything can add actions to it, since the handlers
            // subscribed below only queue work.
            _actionQueue.Init();
            _sessionDuration.StartNewSession();

            // The state manager starts from the current lock and snooze state before any presence
            // reaches it.
            _blurStateManager.Run(_sessionWatcher.SessionIsLocked, IsSnoozed);
            _userSettings.SettingsUpdated += OnUserSettingsUpdated;

            // While snoozed, the aggregator and display subscription are not set up; OnSnoozeEnded
            // does that later.
            if (!IsSnoozed) SetupNonSnoozedDependencies();


            _sessionWatcher.SessionEnding += OnSessionEnding;
            _sessionWatcher.SessionIsLockedChanged += OnSessionLockedChanged;
        }

        protected override void OnHalt()
        {
            _actionQueue.Reset();
            _userSettings.SettingsUpdated -= OnUserSettingsUpdated;

            _blurStateManager.Halt();

            // Records, under the disabled key, how long the blur state had been unchanged before
            // the halt.
            _statisticsRecorder.Record("security.blur.disabled",
                _sessionDuration.StartNewSession().TotalSeconds);

            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= OnDisplaySettingsChanged;

            // Null-conditional because the aggregator is created only when the feature was set up
            // while not snoozed.
            _presenceAggregator?.Stop();
            _sessionWatcher.SessionIsLockedChanged -= OnSessionLockedChanged;
            _sessionWatcher.SessionEnding -= OnSessionEnding;
        }

        private bool IsHighPrivacyMode(HighPrivacyMode mode)
        {
            // All three must hold: the availability controller enables the high privacy settings,
            // the user enabled them, and the stored mode number equals the requested mode.
            return _availabilityController.IsEnabled<HighPrivacyModeSettings>() &&
                   _userSettings.Security.BlurScreen.HighPrivacyMode.Enabled &&
                   _userSettings.Security.BlurScreen.HighPrivacyMode.Mode == (int)mode;
        }

        private void OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            // Ignored while snoozed; SetupNonSnoozedDependencies calls this again with null
            // arguments once the snooze ends.
            if (IsSnoozed) return;

            _blurStateManager.IgnoreDisplayRequiredFlag = _userSettings.Security.BlurScreen.IgnoreDisplayRequiredFlag;
            // Extreme mode with blur enabled forces dimming on, but marks it as auto-enabled only
            // if it was off before.
            if (_userSettings.Security.BlurScreen.Enabled && IsHighPrivacyMode(HighPrivacyMode.Extreme))
            {
                if (!_userSettings.Presence.DimScreen.Enabled)
                {
                    _userSettings.Presence.DimScreen.Enabled = true;
                    _autoEnableDimFeature = true;
                }
            }
            else if (_autoEnableDimFeature)
            {
                _userSettings.Presence.DimScreen.Enabled = false;
                _autoEnableDimFeature = false;
            }
            // Rebuilt because the blur timeout and input check interval given to the aggregator
            // may have changed.
            if (IsRunning) SetupPresenceAggregator();
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // A display change can alter the number of tracked screens, which changes
            // ComputeBlurTimeout, so the aggregator is rebuilt with the new timeout.
            SetupPresenceAggregator();
        }
        
        private void OnFaceIdStatusChanged(object sender, FaceIdStateData data)
        {
            // Null data is treated as Undetermined; the status is captured now and applied when
            // the queued action runs.
            var status = data?.Status ?? FaceIdStatus.Undetermined;

            WriteToLogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (queuing)");
            _actionQueue.Add(() => UpdateStateManagerWithFaceIdStatus(status));
        }

        private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
        {
            // Every report is handled as a queued action, so it is ordered with face-id and
            // session events.
            _actionQueue.Add(() =>
            {
                // An error stops absence timing and cancels a pending blur back to Normal, then
                // the status is still handled by the switch below.
                if (aggregatedPresenceInfo.Error)
                {
                    _lastAbsenceTimestamp = null;
                    if (_blurStateManager.CurrentStateId == PrivacyBlurState.PendingBlur)
                        _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.Unknown);
                }

                switch (aggregatedPresenceInfo.Status)
                {
                    case GenericPresenceInfo.PresenceStatus.Present:
                        // Only Sensor or Fused senders count as seen presence; presence reported
                        // by other senders alone starts the absence clock if none is running.
                        if (
                            aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Sensor) ||
                            aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Fused)
                        )
                        {
                            _lastAbsenceTimestamp = null;
                            _blurStateManager.DetectedPresence();
                        }
                        else if (_lastAbsenceTimestamp == null)
                        {
                            _lastAbsenceTimestamp = _timeProvider.Timestamp;
                        }

                        // HID input is passed on separately whenever the HidDetector is among the
                        // senders, whatever happened above.
                        if (!aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.HidDetector)) break;
                        _blurStateManager.HidInput();
                        break;

                    case GenericPresenceInfo.PresenceStatus.Absent:
                        // The first Sensor or Fused absence starts the clock and asks for a blur
                        // after the full timeout.
                        if (
                            _lastAbsenceTimestamp == null &&
                            (
                                aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Sensor) ||
                                aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Fused)
                            )
                        )
                        {
                            _lastAbsenceTimestamp = _timeProvider.Timestamp;
                            _blurStateManager.DetectedAbsence(ComputeBlurTimeout());
                            break;
                        }

                        // Later absence reports matter only while the clock runs and the
                        // HidDetector is a sender; others are dropped.
                        if (
                            _lastAbsenceTimestamp == null ||
                            !aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.HidDetector)
                        )
                            break;

                        // Remaining time is the timeout minus time since absence began. Example:
                        // 10 s timeout, absence seen 4 s ago gives 6 s; seen 12 s ago gives -2 s,
                        // which is negative, so the full 10 s is used instead.
                        var timeSinceAbsenceInOfficeOrWorstCase = _lastAbsenceTimestamp == null
                            ? TimeSpan.FromSeconds(0)
                            : _timeProvider.Timestamp - _lastAbsenceTimestamp;
                        var realTimeLeft = ComputeBlurTimeout() - timeSinceAbsenceInOfficeOrWorstCase;
                        _blurStateManager.DetectedAbsence(realTimeLeft.Value.TotalMilliseconds < 0
                            ? ComputeBlurTimeout()
                            : realTimeLeft.Value);
                        break;

                    // Unknown and Undetermined presence leave the state unchanged.
                    case GenericPresenceInfo.PresenceStatus.Unknown:
                        break;
                    case GenericPresenceInfo.PresenceStatus.Undetermined:
                        break;

                    default:
                        // Thrown inside the queued action, not in the aggregator callback.
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        private void UpdateStateManagerWithFaceIdStatus(FaceIdStatus status)
        {
            this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (execution)");
            // Known passes a zero delay to the state manager; status values not listed are
            // ignored.
            switch (status)
            {
                case FaceIdStatus.Undetermined:
                    _blurStateManager.FaceIdStatusUnknown();
                    break;
                case FaceIdStatus.Known:
                    _blurStateManager.FaceIdStatusRecognized(TimeSpan.Zero);
                    break;
                case FaceIdStatus.Unknown:
                    _blurStateManager.FaceIdStatusUnrecognized();
                    break;
            }
        }

        private void OnSessionLockedChanged(object sender, bool e)
        {
            // The event argument is not used; the lock state is read from the watcher when the
            // action runs, so it reflects the state at that time.
            _actionQueue.Add(() =>
            {
                if (_sessionWatcher.SessionIsLocked)
                {
                    _blurStateManager.SessionLocked();
                }
                else
                {
                    _blurStateManager.SessionUnlocked();
                    _statisticsRecorder.Record("security.lockwindows.deactivated");
                }
            });
        }

        private void OnSessionEnding(object sender, EventArgs e)
        {
            _actionQueue.Add(() => { _blurStateManager.SessionEnded(); });
        }

        private void BlurScreen()
        {
            // Only acts when the state manager is in a blurred state; a Blur event in any other
            // state does nothing.
            if (_blurStateManager.CurrentStateId != PrivacyBlurState.Blurred &&
                _blurStateManager.CurrentStateId != PrivacyBlurState.BlurredWithFaceId) return;

            // If the aggregator still sees user activity, the state returns to Normal with
            // HidInput as the reason instead of blurring.
            if (_presenceAggregator.IsUserActive())
            {
                _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
                return;
            }

            this.LogInfo("Requesting Privacy Blur Screen");
            _blurWindowsManager.RequestPrivacyScreenBlur();
            // Records the time since the last blur state change together with the selected high
            // privacy mode number.
            _statisticsRecorder.Record("security.blur.activated",
                _sessionDuration.StartNewSession().TotalSeconds, _userSettings.Security.BlurScreen.HighPrivacyMode.Mode);

            // Face-id updates are only wanted while blurred, so the subscription is made here and
            // dropped on unblur.
            if (_faceIdFeature.IsRunning)
                SubscribeToFaceId();
        }

        private void BlurDelayed(object sender, EventArgs e)
        {
            _statisticsRecorder.Record("security.blur.aborted",
                EyeXInteractionStatisticsKeys.BlurFailureReason.None);
        }

        private void SubscribeToFaceId()
        {
            lock (_faceIdSubscriptionLock)
            {
                this.LogInfo("Subscribing to FaceId status notifications");
                // The stream subscription is created once and reused; the handler is attached on
                // each call.
                if (_faceIdStateSubscription == null)
                    _faceIdStateSubscription = _streamManager.Subscribe(StreamType.FaceIdState, null, null) as
                        IFaceIdStateSubscription;
                _faceIdStateSubscription.Data += OnFaceIdStatusChanged;
            }
        }

        private void UnsubscribeFromFaceId()
        {
            lock (_faceIdSubscriptionLock)
            {
                // Only the handler is detached; the subscription object is kept for the next blur.
                if (_faceIdStateSubscription == null) return;
                WriteToLogInfo("Unsubscribing from FaceId status notifications");
                _faceIdStateSubscription.Data -= OnFaceIdStatusChanged;
            }
        }

        private void UnblurScreen(bool animate, BlurStateChangedReason source)
        {
            this.LogInfo("Requesting Privacy Screen Unblur");
            _blurWindowsManager.RequestPrivacyScreenUnblur();
            // Records the time spent blurred together with the reason passed by the state manager.
            _statisticsRecorder.Record("security.blur.unactivated",
                _sessionDuration.StartNewSession().TotalSeconds, source);
            UnsubscribeFromFaceId();
        }

        private void WriteToLogInfo(string message)
        {
            this.LogInfo("PrivacyFeature - " + message);
        }

        private void DisplayUnknownFaceAlert(object sender, EventArgs e)
        {
            _blurWindowsManager.ShowPrivacyScreenUnknownFaceAlert();
        }

        private void LockSession(object sender, EventArgs e)
        {
            this.LogInfo("Windows is going to be locked");
            // The lock statistic is recorded with PrivacyService as origin before Windows is asked
            // to lock.
            _statisticsRecorder.Record("security.lockwindows.activated",
                EyeXInteractionStatisticsKeys.LockOrigin.PrivacyService, 0);
            _monitorPowerController.LockWindows();
        }

        private void FastUnBlur(object sender, BlurStateChangedEventArgs e)
        {
            UnblurScreen(false, e.Reason);
        }

        private void SmoothUnBlur(object sender, BlurStateChangedEventArgs e)
        {
            UnblurScreen(true, e.Reason);
        }

        private void Blur(object sender, EventArgs e)
        {
            BlurScreen();
        }

        private void SnoozeRequested(object sender, EventArgs e)
        {
            // The snooze itself is handled by the base class, which later calls OnSnoozeStarted
            // and OnSnoozeEnded.
            RequestSnooze(new SnoozeClientInfo
            {
                SnoozeStartedStatisticsKey = EyeXInteractionStatisticsKeys.StatisticsSnoozeRequested,
                SnoozeTimeIncreasedStatisticsKey = EyeXInteractionStatisticsKeys.StatisticsSnoozeIncreased
            });
        }

        protected override void OnSnoozeStarted()
        {
            TearDownSnoozedDependencies();
        }

        protected override void OnSnoozeEnded()
        {
            // Restarted with snoozed set to false and the current lock state before presence input
            // resumes.
            _blurStateManager.Run(_sessionWatcher.SessionIsLocked, false);
            SetupNonSnoozedDependencies();
        }

        private void SetupNonSnoozedDependencies()
        {
            // Settings are applied first so the dim and display-required flag state is in place
            // before the aggregator starts.
            OnUserSettingsUpdated(this, null);
            SetupPresenceAggregator();
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        private void TearDownSnoozedDependencies()
        {
            _presenceAggregator.Stop();
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= OnDisplaySettingsChanged;
        }

        private void SetupPresenceAggregator()
        {
            // The previous aggregator is stopped before replacement so two never report at once.
            _presenceAggregator?.Stop();
            _presenceAggregator = _presenceAggregatorFactory.Create(_presenceStreamSelector.PrivacyStreams,
                new HidStatusProviderData
                {
                    CheckInputInterval = _userSettings.Presence.PresenceAggregator.CheckInputInterval,
                    InputPresentToAbsentTime = ComputeBlurTimeout()
                }, OnAggregatedPresence);
            _presenceAggregator.Start();
        }
    }
}
