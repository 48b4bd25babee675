/*
 * Runs the privacy blur. Presence reports from an aggregator, Face ID status changes and Windows
 * session events are each turned into actions on a shared action queue, and those actions drive a
 * PrivacyBlurStateManager that decides when to blur, unblur, lock, alert or snooze. The state
 * manager's events come back into this class, which then calls the blur window manager, the
 * monitor power controller and the statistics recorder. OnRun initializes the queue and starts the
 * state manager before any handlers are hooked, and OnHalt resets the queue before unhooking them.
 * While snoozed, the aggregator and the display listener are torn down and settings updates are
 * ignored; both are rebuilt when the snooze ends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Api.StreamSelectors;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class PrivacyFeature : RunnableBase
    {
        /// <summary>
        /// Serializes creation of _faceIdStateSubscription and the attaching and detaching of its
        /// handler in SubscribeToFaceId and UnsubscribeFromFaceId.
        /// </summary>
        private readonly object _faceIdSubscriptionLock = new object();
        private readonly object _statisticsLock = new object();

        private readonly IUserSettings _userSettings;
        private readonly ISessionWatcher _sessionWatcher;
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
        /// Each StartNewSession call supplies the duration recorded in the next blur statistic
        /// (activated, unactivated or disabled).
        /// </summary>
        private readonly AtomicSessionDuration _sessionDuration;

        /// <summary>
        /// Time when the user was first seen as absent. Presence from a presence sensor clears it,
        /// and a later HID absence uses it to shorten the remaining blur timeout.
        /// </summary>
        private MonotonicTimestamp? _lastAbsenceTimestamp;

        private IFaceIdStateSubscription _faceIdStateSubscription;
        /// <summary>
        /// Latest Face ID status, stored as its integer value. The stream callback writes it and
        /// the queued action reads it.
        /// </summary>
        private readonly AtomicLong _faceIdStatus;
        private readonly IPrivacyPresenceStreamSelector _presenceStreamSelector;
        private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
        /// <summary>
        /// Null until the first SetupPresenceAggregator call, which replaces it on every call after
        /// that.
        /// </summary>
        private IPresenceAggregator _presenceAggregator;

        public PrivacyFeature(
            IUserSettings userSettings,
            ISessionWatcher sessionWatcher,
            IDisplayRequiredFlag displayRequiredFlag,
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
            IPresenceAggregatorFactory presenceAggregatorFactory) : base(snoozeHandler)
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
            _timeProvider = timerFactory.TimeProvider;
            _actionQueue = actionQueue;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _sessionDuration = new AtomicSessionDuration(_timeProvider);

            // The state manager gets the BlurScreen settings node, the Face ID feature and the
            // shared queue. The handlers subscribed below are how it asks this class to change the
            // screen or the session.
            _blurStateManager = new PrivacyBlurStateManager(_userSettings.Security.BlurScreen, _faceIdFeature, timerFactory, _actionQueue, displayRequiredFlag);
            _blurStateManager.Blur += Blur;
            _blurStateManager.FastUnBlur += FastUnBlur;
            _blurStateManager.SmoothUnBlur += SmoothUnBlur;
            _blurStateManager.LockSession += LockSession;
            _blurStateManager.DisplayUnknownFaceAlert += DisplayUnknownFaceAlert;
            _blurStateManager.SnoozeRequested += SnoozeRequested;
            _blurStateManager.BlurDelayed += BlurDelayed;

            // Starts as Unknown, so a queued status action run before any stream data sees
            // Unknown.
            _faceIdStatus = new AtomicLong((int)FaceIdStatus.Unknown);
        }

        protected override string FeatureName
        {
            get { return "Privacy"; }
        }

        /// <summary>
        /// The queue is initialized before any handler can enqueue work. The state manager starts
        /// with the current lock and snooze state before presence or session events can reach it.
        /// </summary>
        protected override Task OnRun()
        {
            _actionQueue.Init();
            _sessionDuration.StartNewSession();

            _blurWindowsManager.BlurChanged += BlurWindowsManagerOnBlurChanged;
            _blurStateManager.Run(_sessionWatcher.SessionIsLocked, IsSnoozed);

            _userSettings.SettingsUpdated += OnUserSettingsUpdated;

            // If the feature starts while snoozed, the aggregator and the display listener stay
            // down until OnSnoozeEnded sets them up.
            if (!IsSnoozed)
            {
                SetupNonSnoozedDependencies();
            }

            _sessionWatcher.SessionEnding += OnSessionEnding;
            _sessionWatcher.SessionIsLockedChanged += OnSessionLockedChanged;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            // The queue is reset before the state manager is halted and before any handler is
            // removed.
            _actionQueue.Reset();

            _userSettings.SettingsUpdated -= OnUserSettingsUpdated;
            _blurStateManager.Halt();
            _blurWindowsManager.BlurChanged -= BlurWindowsManagerOnBlurChanged;

            // Records the time since the last blur transition under the disabled key.
            _statisticsRecorder.Record("security.blur.disabled", _sessionDuration.StartNewSession().TotalSeconds);

            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= OnDisplaySettingsChanged;
            // Null-conditional because the aggregator is never created when the feature ran only
            // while snoozed.
            _presenceAggregator?.Stop();


            _sessionWatcher.SessionIsLockedChanged -= OnSessionLockedChanged;
            _sessionWatcher.SessionEnding -= OnSessionEnding;
            return Task.CompletedTask;
        }

        /// <summary>
        /// True only when the availability controller allows high privacy mode, the user has
        /// enabled it, and the stored mode integer equals the requested enum value.
        /// </summary>
        private bool IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode mode)
        {
            return _availabilityController.IsEnabled<HighPrivacyModeSettings>()
                   && _userSettings.Security.BlurScreen.HighPrivacyMode.Enabled
                   && _userSettings.Security.BlurScreen.HighPrivacyMode.Mode == (int) mode;
        }

        /// <summary>
        /// Ignored while snoozed. Otherwise it copies the display-required override into the state
        /// manager and, when running, rebuilds the aggregator so that a changed timeout or check
        /// interval takes effect.
        /// </summary>
        private Task OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            if (IsSnoozed)
            {
                return Task.CompletedTask;
            }
            
            _blurStateManager.IgnoreDisplayRequiredFlag = _userSettings.Security.BlurScreen.IgnoreDisplayRequiredFlag;

            if (IsRunning)
            {
                SetupPresenceAggregator();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The number of screens feeds ComputeBlurTimeout, so a display change rebuilds the
        /// aggregator with the new timeout.
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            SetupPresenceAggregator();
        }


        /// <summary>
        /// Null data counts as Unknown. Only the status is stored here, and the queued action reads
        /// whichever status is latest when it runs, so two quick changes can both execute with the
        /// second status.
        /// </summary>
        private void OnFaceIdStatusChanged(object sender, FaceIdStateData data)
        {
            var status = data?.Status ?? FaceIdStatus.Unknown;
            _faceIdStatus.Set((int)status);

            WriteToLogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (queuing)");
            _actionQueue.Add(UpdateStateManagerWithFaceIdStatus);
        }

        /// <summary>
        /// Uses the presence timeout only when the device reports UserPresence and either High mode
        /// is active, or Normal mode is active with more than one screen. For example, two screens
        /// in Normal mode give BlurScreenPresenceTimeout, while one screen in Normal mode gives
        /// BlurScreenTimeout.
        /// </summary>
        private TimeSpan ComputeBlurTimeout()
        {
            if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.UserPresence) && 
                (IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode.High) || 
                    (_eyeTrackingScreenProvider.Current.Screens.Count() > 1 && IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode.Normal))))
            {
                return TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenPresenceTimeout);
            }

            return TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenTimeout);
        }

        /// <summary>
        /// Runs on the action queue. Recognized is passed on with a zero delay, and any status
        /// other than the three listed does nothing.
        /// </summary>
        private void UpdateStateManagerWithFaceIdStatus()
        {
            var status = (FaceIdStatus)_faceIdStatus.Get();
            this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (execution)");

            switch (status)
            {
                case FaceIdStatus.Recognized:
                    _blurStateManager.FaceIdStatusRecognized(TimeSpan.Zero);
                    break;
                case FaceIdStatus.NotRecognized:
                    _blurStateManager.FaceIdStatusUnrecognized();
                    break;
                case FaceIdStatus.Unknown:
                    _blurStateManager.FaceIdStatusUnknown();
                    break;
            }
        }

        /// <summary>
        /// The bool argument is ignored. The queued action reads SessionIsLocked when it runs, so
        /// it acts on the lock state at execution time.
        /// </summary>
        private void OnSessionLockedChanged(object sender, bool e)
        {
            _actionQueue.Add(() =>
            {
                if (_sessionWatcher.SessionIsLocked)
                {
                    _blurStateManager.SessionLocked();
                }
                else
                {
                    _blurStateManager.SessionUnlocked();
                    // Only unlocking is recorded here; locking is recorded where the lock is
                    // requested.
                    _statisticsRecorder.Record("security.lockwindows.deactivated");
                }
            });
        }

        private void OnSessionEnding(object sender, EventArgs e)
        {
            _actionQueue.Add(() =>
            {
                _blurStateManager.SessionEnded();
            });
        }

        /// <summary>
        /// All handling is queued so that it is ordered with the Face ID and session actions on the
        /// same queue.
        /// </summary>
        private void OnAggregatedPresence(
            AggregatedPresenceInfo aggregatedPresenceInfo)
        {
            _actionQueue.Add(() =>
            {
                // An error clears the absence mark and cancels a pending blur. The status is still
                // handled by the switch below.
                if (aggregatedPresenceInfo.Error)
                {
                    _lastAbsenceTimestamp = null;

                    if (_blurStateManager.CurrentStateId == PrivacyBlurState.PendingBlur)
                    {
                        _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.Unknown);
                    }
                }

                switch (aggregatedPresenceInfo.Status)
                {
                    case GenericPresenceInfo.PresenceStatus.Present:
                        // Only the presence sensors count as confirming the user. When presence
                        // comes only from other senders, an absence mark starts if none exists, so
                        // the absence period is measured from the first report without sensor
                        // presence.
                        if (aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Presence) ||
                            aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.UserPresence))
                        {
                            _lastAbsenceTimestamp = null;
                            _blurStateManager.DetectedPresence();
                        }
                        else if(!_lastAbsenceTimestamp.HasValue)
                        {
                            _lastAbsenceTimestamp = _timeProvider.Timestamp;
                        }

                        // HID presence is reported separately, whether or not a sensor also
                        // reported presence.
                        if (aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Hid))
                        {
                            _blurStateManager.HidInput();
                        }

                        break;
                    case GenericPresenceInfo.PresenceStatus.Unknown:
                    case GenericPresenceInfo.PresenceStatus.Error:
                        break;
                    case GenericPresenceInfo.PresenceStatus.Away:
                        // The first sensor absence with no earlier mark sets the mark and starts
                        // the full blur timeout.
                        if (!_lastAbsenceTimestamp.HasValue &&
                            (aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Presence) ||
                             aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.UserPresence)))
                        {
                            _lastAbsenceTimestamp = _timeProvider.Timestamp;
                            _blurStateManager.DetectedAbsence(ComputeBlurTimeout());
                            break;
                        }

                        // HID turned absent after an absence was already marked. The state manager
                        // waits only for the part of the timeout that is left.
                        if (_lastAbsenceTimestamp.HasValue && aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Hid))
                        {
                            
                            TimeSpan timeSinceAbsence = _lastAbsenceTimestamp.HasValue
                                ? _timeProvider.Timestamp - _lastAbsenceTimestamp.Value
                                : TimeSpan.FromSeconds(0);

                            //Only change presence detection if HID change to Absent
                            var timeToDetectAbsence = ComputeBlurTimeout() - timeSinceAbsence;

                            // With a 30 s timeout and absence marked 10 s ago, the wait is 20 s.
                            // Absence marked 40 s ago gives -10 s, which is replaced by the full
                            // 30 s.
                            _blurStateManager.DetectedAbsence(timeToDetectAbsence.TotalMilliseconds < 0 ? ComputeBlurTimeout() : timeToDetectAbsence);
                        }

                        break;
                    default:
                        // Reached only for status values outside the four handled above.
                        throw new ArgumentOutOfRangeException();
                }

            });
        }

        /// <summary>
        /// Acts only when the state manager is in Blurred or BlurredWithFaceId, so a Blur event
        /// that arrives in another state is dropped.
        /// </summary>
        private void BlurScreen()
        {
            if (_blurStateManager.CurrentStateId != PrivacyBlurState.Blurred && _blurStateManager.CurrentStateId != PrivacyBlurState.BlurredWithFaceId)
            {
                return;
            }

            // If the aggregator still reports the user as active, the blur is abandoned and the
            // state returns to Normal with HidInput as the reason.
            if (_presenceAggregator.IsUserActive() == true)
            {
                _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
                return;
            }

            this.LogInfo("Requesting Privacy Blur Screen");
            _blurWindowsManager.RequestPrivacyScreenBlur();
            // Records the time since the last transition together with the high privacy mode
            // integer.
            _statisticsRecorder.Record("security.blur.activated", _sessionDuration.StartNewSession().TotalSeconds, _userSettings.Security.BlurScreen.HighPrivacyMode.Mode);

            // Face ID notifications are taken only while the screen is blurred and only if that
            // feature is running. UnblurScreen detaches the handler again.
            if (_faceIdFeature.IsRunning)
            {
                SubscribeToFaceId();
            }
        }

        private void BlurDelayed(object sender, EventArgs e)
        {
            _statisticsRecorder.Record("security.blur.aborted", EyeXInteractionStatisticsKeys.BlurFailureReason.DisplayFlag);
        }

        /// <summary>
        /// The subscription object is created on first use and then kept. Each call attaches
        /// OnFaceIdStatusChanged to its Data event.
        /// </summary>
        private void SubscribeToFaceId()
        {
            lock (_faceIdSubscriptionLock)
            {
                this.LogInfo("Subscribing to FaceId status notifications");

                if (_faceIdStateSubscription is null)
                {
                    _faceIdStateSubscription = _streamManager.Subscribe(StreamType.FaceIdState) as IFaceIdStateSubscription;
                }

                _faceIdStateSubscription.Data += OnFaceIdStatusChanged;
            }
        }

        /// <summary>
        /// Only detaches the handler and keeps the subscription object for a later
        /// SubscribeToFaceId. Returns quietly if no subscription has ever been made.
        /// </summary>
        private void UnsubscribeFromFaceId()
        {
            lock (_faceIdSubscriptionLock)
            {
                if (_faceIdStateSubscription is null)
                {
                    return;
                }

                WriteToLogInfo("Unsubscribing from FaceId status notifications");
                _faceIdStateSubscription.Data -= OnFaceIdStatusChanged;
            }
        }

        /// <summary>
        /// Fast and smooth unblur both come here. The state manager's reason is recorded with the
        /// time since the last transition.
        /// </summary>
        private void UnblurScreen(bool animate, BlurStateChangedReason source)
        {
            this.LogInfo("Requesting Privacy Screen Unblur");
            _blurWindowsManager.RequestPrivacyScreenUnblur();
            _statisticsRecorder.Record("security.blur.unactivated", _sessionDuration.StartNewSession().TotalSeconds, source);

            UnsubscribeFromFaceId();
        }

        private void WriteToLogInfo(string message)
        {
            this.LogInfo("PrivacyFeature - " + message);
        }

        private void DisplayUnknownFaceAlert(object sender, EventArgs eventArgs)
        {
            _blurWindowsManager.ShowPrivacyScreenUnknownFaceAlert();
        }

        private void LockSession(object sender, EventArgs eventArgs)
        {
            this.LogInfo("Windows is going to be locked");
            // Recorded with Face ID as the lock origin before the lock is requested.
            _statisticsRecorder.Record("security.lockwindows.activated", EyeXInteractionStatisticsKeys.LockOrigin.FaceId, 0);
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

        /// <summary>
        /// The two keys let the snooze handling record the start of a snooze and any extension of
        /// it.
        /// </summary>
        private void SnoozeRequested(object sender, EventArgs e)
        {
            RequestSnooze(new SnoozeClientInfo
            {
                SnoozeStartedStatisticsKey = "security.blur.snoozed",
                SnoozeTimeIncreasedStatisticsKey = "security.blur.snoozed.prolonged",
            });
        }

        /// <summary>
        /// Stops the aggregator and the display listener so that no presence actions are queued
        /// while snoozed.
        /// </summary>
        protected override void OnSnoozeStarted()
        {
            TearDownSnoozedDependencies();
        }

        protected override void OnSnoozeEnded()
        {
            // Restarts the state manager as not snoozed with the current lock state before
            // presence input resumes.
            _blurStateManager.Run(_sessionWatcher.SessionIsLocked, false);
            SetupNonSnoozedDependencies();
        }

        /// <summary>
        /// Calls the settings handler with null args, which it does not read, to apply
        /// IgnoreDisplayRequiredFlag and, when running, build the aggregator. It then builds the
        /// aggregator and listens for display changes.
        /// </summary>
        private void SetupNonSnoozedDependencies()
        {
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
            // The old aggregator is stopped before it is replaced, so two aggregators never feed
            // OnAggregatedPresence at once.
            _presenceAggregator?.Stop();

            _presenceAggregator = _presenceAggregatorFactory.Create(_presenceStreamSelector.PrivacyStreams,
                new HidStatusStreamSettings
                {
                    CheckInputInterval = _userSettings.Presence.PresenceAggregator.CheckInputInterval,
                    InputPresentToAbsentTime = ComputeBlurTimeout()
                },
                OnAggregatedPresence);

            _presenceAggregator.Start();
        }

        /// <summary>
        /// Only logs the new blur state; no state here depends on it.
        /// </summary>
        private void BlurWindowsManagerOnBlurChanged(object sender, BlurChangeEventArgs args)
        {
            this.LogDebug($"Blur changed: blurred = {args.IsCurrentlyBlurred}");
        }
    }
}
