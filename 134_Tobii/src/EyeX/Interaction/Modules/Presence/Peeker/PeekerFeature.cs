/*
 * Runs the peeker privacy feature. It turns each peeker-stream sample into blur or unblur requests
 * on a PrivacyBlurStateManager, and carries out that manager's events through the blur manager:
 * blur, unblur, lock Windows and the unknown-face alert. Stream callbacks, face-id status changes,
 * presence reports and session events are all queued on the action queue, so state-manager calls
 * run in queue order. OnRun initializes the queue, builds and starts the presence aggregator, and
 * attaches handlers before running the state manager; OnHalt resets the queue and detaches the
 * handlers. An aggregator error suspends the feature and detaches the peeker handler until a
 * report without error resumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;
using Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;
using Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings;


namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
    public class PeekerFeature : RunnableBase
    {
        private readonly IStreamManager _streamManager;
        private readonly IUserSettings _userSettings;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IFaceIdFeature _faceIdFeature;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IPeekerBlurManager _peekerBlurManager;
        private readonly ITimerFactory _timerFactory;
        private readonly SettingsUpdateHandler _settingsUpdateHandler;
        private readonly PeekerStreamSettings _peekerStreamSettings;
        private readonly IPeekerSubscription _peekerSubscription;
        private readonly PrivacyBlurStateManager _blurStateManager;
        private readonly AtomicSessionDuration _sessionDuration;
        private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
        /// <summary>
        /// Not readonly because SetupPresenceAggregator replaces it. It is first assigned when
        /// OnRun calls SetupPresenceAggregator, and BlurScreen and OnHalt call into it.
        /// </summary>
        private IPresenceAggregator _presenceAggregator;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        protected override string FeatureName
        {
            get { return "Peeker"; }
        }

        public PeekerFeature(IStreamManager streamManager, IUserSettings userSettings, ISessionWatcher sessionWatcher,
            IDisplayRequiredFlag displayRequiredFlag, IMonitorPowerController monitorPowerController, IFaceIdFeature faceIdFeature, IStatisticsRecorder statisticsRecorder, 
            IPeekerBlurManager peekerBlurManager, ITimerFactory timerFactory, IActionQueue actionQueue, ISnoozeHandler snoozeHandler, ITimeProvider timeProvider, IPresenceAggregatorFactory presenceAggregatorFactory, ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
            : base(snoozeHandler)
        {
            _streamManager = streamManager;
            _userSettings = userSettings;
            _sessionWatcher = sessionWatcher;
            _displayRequiredFlag = displayRequiredFlag;
            _monitorPowerController = monitorPowerController;
            _faceIdFeature = faceIdFeature;
            _statisticsRecorder = statisticsRecorder;
            _peekerBlurManager = peekerBlurManager;
            _presenceAggregatorFactory = presenceAggregatorFactory;
            _timerFactory = timerFactory;
            _timeProvider = timeProvider;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _sessionDuration = new AtomicSessionDuration(timeProvider);
            _actionQueue = actionQueue;
            // Starting from construction time means the first Tick waits a full TimerTickInterval
            // after the feature is built.
            _lastTickTimestamp = _timeProvider.Timestamp;

            _peekerStreamSettings = new PeekerStreamSettings();
            // The subscription is made once here and kept. OnRun, OnHalt and aggregator reports
            // attach and detach OnPeekerData, and the same settings object is later updated in
            // UpdateSettings.
            _peekerSubscription = _streamManager.Subscribe(StreamType.Peeker, null, _peekerStreamSettings) as IPeekerSubscription;
            // The state manager decides when to blur, unblur or lock, and raises the events wired
            // below, which this class carries out.
            _blurStateManager = new PrivacyBlurStateManager(userSettings.Security.BlurScreen, faceIdFeature, timerFactory, actionQueue, displayRequiredFlag);
            _blurStateManager.Blur += Blur;
            _blurStateManager.FastUnBlur += FastUnBlur;
            _blurStateManager.SmoothUnBlur += SmoothUnBlur;
            _blurStateManager.LockSession += LockSession;
            _blurStateManager.DisplayUnknownFaceAlert += DisplayUnknownFaceAlert;
            _blurStateManager.BlurDelayed += BlurDelayed;
            _blurStateManager.IsSnoozable = false;
            // The handler calls UpdateSettings with the settings, which copies them into the
            // fields read by the tick and decision logic.
            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
        }

        /// <summary>
        /// Stops listening for face-id status before unblurring, so later recognition results no
        /// longer queue state changes. It then records how long the blurred period lasted, using
        /// the duration StartNewSession returns, with the reason.
        /// </summary>
        private void UnblurScreen(bool animate, BlurStateChangedReason reason)
        {
            this.LogInfo("Peeker unblur request");
            UnsubscribeFromFaceId();
            _peekerBlurManager.RequestPeekerUnblurScreen();
            _statisticsRecorder.Record("peeker.blur.unactivated", _sessionDuration.StartNewSession().TotalSeconds, reason);
        }

        /// <summary>
        /// Does nothing when the face-id feature is not running. The stream subscription is created
        /// on first use and reused, and the handler is attached on each call.
        /// </summary>
        private void SubscribeToFaceId()
        {
            if (!_faceIdFeature.IsRunning)
            {
                return;
            }
            if (_peekerPresenceMapEnabled)
            {
                Tobii.Tech.NETCommon.Logging.LogExtensions.LogInfo(this, "Activating presence map");
                _peekerBlurManager.SetPresenceMapVisible(true);
                _statisticsRecorder.Record("peeker.presencemap.shown");
                _peekerPresenceMapActive = true;
            }
            this.LogInfo("Subscribing to FaceId status notifications");
            if (null == _faceIdStateSubscription)
            {
                _faceIdStateSubscription = _streamManager.Subscribe(StreamType.FaceIdState, null, null) as IFaceIdStateSubscription;
            }
            _faceIdStateSubscription.Data += OnFaceIdStatusChanged;
        }

        /// <summary>
        /// Only detaches the handler and hides the presence map; the subscription object is kept
        /// for the next SubscribeToFaceId.
        /// </summary>
        private void UnsubscribeFromFaceId()
        {
            if (null == _faceIdStateSubscription)
            {
                // Cannot unsubscribe from streams we have not subscribed to
                return;
            }

            this.LogInfo("Unsubscribing from FaceId status notifications");
            _faceIdStateSubscription.Data -= OnFaceIdStatusChanged;

            if (_peekerPresenceMapActive)
            {
                _peekerBlurManager.SetPresenceMapVisible(false);
                _statisticsRecorder.Record("peeker.presencemap.shown");
                _peekerPresenceMapActive = false;
            }
        }

        private void BlurScreen(BlurStateChangedReason reason)
        {

            // Queued blur actions can run after the state manager has moved on, so the blur is
            // applied only while it is still in a blurred state.
            if (_blurStateManager.CurrentStateId != PrivacyBlurState.Blurred &&
                _blurStateManager.CurrentStateId != PrivacyBlurState.BlurredWithFaceId)
            {
                // Ignore queued actions if we are not in blurred state
                return;
            }
            // The aggregator reporting an active user cancels the blur and returns the state
            // manager to Normal with reason HidInput.
            if (_presenceAggregator.IsUserActive())
            {
                // Someone is using eyex or keyboard => no reason to blur.
                _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
                return;
            }
            _peekerBlurManager.RequestPeekerBlurScreen();
            // Remembered so GotoUnblur can skip the presence timeout after a blur caused by
            // UserLookedAwayOnPeeker.
            _latestGotoBlurReason = reason;
            this.LogInfo("Requested peeker blur");
            _statisticsRecorder.Record("peeker.blur.activated", _sessionDuration.StartNewSession().TotalSeconds, reason);
            // Face-id listening starts only after blurring, so recognizing the user can lead to an
            // unblur.
            SubscribeToFaceId();
        }

        private void BlurDelayed(object sender, EventArgs e)
        {
            _statisticsRecorder.Record("peeker.blur.aborted", EyeXInteractionStatisticsKeys.BlurFailureReason.UserNotPresent);
        }
        
        private void OnFaceIdStatusChanged(object sender, FaceIdStateData data)
        {
            // Missing data is treated as FaceIdStatus.Unknown.
            FaceIdStatus status = data?.Status ?? FaceIdStatus.Unknown;
            this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (queuing)");
            // Only the status value is captured, and the state manager is updated later on the
            // action queue.
            _actionQueue.Add(() => UpdateStateManagerWithFaceIdStatus(status));
        }

        private void UpdateStateManagerWithFaceIdStatus(FaceIdStatus status)
        {
            this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (execution)");
            // Any status other than these three leaves the state manager unchanged.
            switch (status)
            {
                case FaceIdStatus.Recognized:
                    // The setting is in seconds; for example, a value of 2 gives the state manager
                    // a 2 s timeout.
                    _blurStateManager.FaceIdStatusRecognized(TimeSpan.FromSeconds(_userSettings.Security.Peeker.GotoPresenceTimeout));
                    break;
                case FaceIdStatus.Unrecognized:
                    _blurStateManager.FaceIdStatusUnrecognized();
                    break;
                case FaceIdStatus.Unknown:
                    _blurStateManager.FaceIdStatusUnknown();
                    break;
            }
        }

        private void DisplayUnknownFaceAlert(object sender, EventArgs e)
        {
            // The alert is shown only when the WhenPresent setting is off.
            if (!_doBlurWhenPresent)
            {
                _peekerBlurManager.ShowPeekerUnknownFaceAlert();
            }
        }

        private void LockSession(object sender, EventArgs e)
        {
            this.LogInfo("Windows is going to be locked");
            // Recorded with Peeker as the lock origin before asking the monitor power controller
            // to lock Windows.
            _statisticsRecorder.Record("security.lockwindows.activated", EyeXInteractionStatisticsKeys.LockOrigin.Peeker, 0);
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

        private void Blur(object sender, BlurStateChangedEventArgs e)
        {
            BlurScreen(e.Reason);
        }

        private void UpdateSettings(IUserSettings userSettings)
        {
            _doBlurWhenPresent = userSettings.Security.Peeker.WhenPresent;
            // The aggregator is rebuilt here with the new intervals only while running and
            // snoozed; otherwise the next OnRun rebuilds it from the current settings.
            if (base.IsRunning && base.IsSnoozed)
            {
                SetupPresenceAggregator();
            }
            _peekerPresenceMapEnabled = userSettings.Security.PeekerMap.Enabled;
            // Pushes the collaboration-exit timeout, converted from seconds, into the stream
            // settings given to the peeker subscription.
            _peekerStreamSettings.ExitCollaborationStateTimeout.Invoke(TimeSpan.FromSeconds(_userSettings.Security.Peeker.ExitCollaborationStateTimeout));
            _blurStateManager.IgnoreDisplayRequiredFlag = userSettings.Security.Peeker.IgnoreDisplayRequiredFlag;
            // The state manager gets its own copy; this field is what Tick and OnPeekerData read.
            _ignoreDisplayRequiredFlag = userSettings.Security.Peeker.IgnoreDisplayRequiredFlag;
        }

        private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
        {
            _actionQueue.Add(() =>
            {
                // Only a Changed report whose senders include HidInput counts as user input for
                // the state manager.
                if (GenericPresenceInfo.PresenceStatus.Changed == aggregatedPresenceInfo.Status &&
                    aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.HidInput))
                {
                    _blurStateManager.HidInput();
                }

                if (aggregatedPresenceInfo.Error)
                {
                    // we have no device or they are not working correctly and thus cannot rely on them
                    // -> suspend
                    if (IsSuspended) return;
                    Suspend();
                    // Detached so no new peeker samples are queued while suspended.
                    _peekerSubscription.Data -= OnPeekerData;
                    // if we were blurred due to peeker reset to normal
                    if (_blurStateManager.CurrentStateId == PrivacyBlurState.PendingBlur)
                        _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.Unknown);
                    // clear peekers 
                    Tick(new PeekerData { Peekers = new FaceData[] { } });
                }
                else
                {
                    // re-subscribe if necessary
                    if (!IsSuspended) return;
                    Resume();
                    _peekerSubscription.Data += OnPeekerData;
                }
            });
        }

        private MonotonicTimestamp _lastTickTimestamp;

        private readonly ITimeProvider _timeProvider;

        private bool _doBlurWhenPresent = false;

        private IFaceIdStateSubscription _faceIdStateSubscription;

        private bool _peekerPresenceMapEnabled = false;
        private bool _ignoreDisplayRequiredFlag = false;
        private bool _peekerPresenceMapActive;

        /// <summary>
        /// Throttles Tick. Duration() makes a negative difference count as positive. For example,
        /// with a 1 s interval, a sample 0.3 s after the last tick returns false, and one 1.0 s
        /// after returns true and moves the reference point.
        /// </summary>
        private bool ShouldTick()
        {
            MonotonicTimestamp now = _timeProvider.Timestamp;
            TimeSpan timeSpan = (now - _lastTickTimestamp).Duration();
            if (timeSpan < TimeSpan.FromSeconds(_userSettings.Security.Peeker.TimerTickInterval))
                return false;
            _lastTickTimestamp = now;
            return true;
        }

        private bool _peekerNotificationShowing = false;
        private BlurStateChangedReason _latestGotoBlurReason = BlurStateChangedReason.Unknown;
        private IActionQueue _actionQueue;

        private void Tick(PeekerData peekerData)
        {
            // True when the display-required flag is honored (the setting is off) and set. In that
            // case notification statistics are not recorded and an empty face list is shown.
            bool ignoreDisplayRequiredFlag = !_ignoreDisplayRequiredFlag && _displayRequiredFlag.IsSet;
            // Statistics are recorded only on transitions. Peekers present in two consecutive
            // ticks produce one "shown" record.
            if (peekerData.HasPeekers)
            {
                if (!_peekerNotificationShowing && !ignoreDisplayRequiredFlag)
                {
                    _statisticsRecorder.Record("peeker.notification.shown");
                    this.LogInfo("Peeker detected notification shown.");
                }
                // Updated even when recording is suppressed, so the next transition is judged
                // against the real last state.
                _peekerNotificationShowing = true;
            }
            else
            {
                if (_peekerNotificationShowing && !ignoreDisplayRequiredFlag)
                {
                    _statisticsRecorder.Record("peeker.notification.removed");
                    this.LogInfo("Peeker not detected notification removed.");
                }
                _peekerNotificationShowing = false;
            }
            //when applications are active peekers and user faces are not shown on the screen
            _peekerBlurManager.SetFaceData(ignoreDisplayRequiredFlag ? new FaceData[] { } : peekerData.Peekers);
        }

        private void OnPeekerData(object sender, PeekerData peekerData)
        {
            _actionQueue.Add(() =>
            {
                // Samples queued before a suspension are dropped when they execute.
                if (IsSuspended) return;
                // Only the face display is throttled; the blur decisions below run for every
                // sample.
                if (ShouldTick())
                {
                    Tick(peekerData);
                }
                // While the display-required flag is honored and set, no blur or unblur is
                // requested.
                if (!_ignoreDisplayRequiredFlag && _displayRequiredFlag.IsSet) return;
                if (!peekerData.HasFaces) return;
                // The first matching branch wins. Looking away with peekers present blurs after
                // UserTurnedAwayTimeout. A face switching to a peeker blurs immediately. With
                // WhenPresent on, peekers blur after PeekersDetectedTimeout. Otherwise a present
                // user unblurs.
                if (!peekerData.IsCollaborating)
                {
                    if (peekerData.UserLookedAwayButStillTracking && peekerData.HasPeekers)
                    {
                        GotoBlur(BlurStateChangedReason.UserLookedAwayButStillTracking, TimeSpan.FromSeconds(_userSettings.Security.Peeker.UserTurnedAwayTimeout));
                    }
                    else if (peekerData.UserTurnedAroundAndFaceSwitchedToPeeker)
                    {
                        GotoBlur(BlurStateChangedReason.UserLookedAwayOnPeeker, TimeSpan.Zero);
                    }
                    else if (_doBlurWhenPresent && peekerData.HasPeekers)
                    {
                        GotoBlur(BlurStateChangedReason.AutoBlurOnPeeker, TimeSpan.FromSeconds(_userSettings.Security.Peeker.PeekersDetectedTimeout));
                    }
                    else if (peekerData.UserIsPresent) // this ensures that the screen is NOT blurred due to a face-recognition-error
                    {
                        GotoUnblur(BlurStateChangedReason.DetectedPresence);
                    }
                }
                else // collaborating
                {
                    // While collaborating, the code only ever unblurs and never blurs.
                    if (peekerData.UserIsPresent) // this ensures that the screen is NOT blurred due to a face-recognition-error
                    {
                        GotoUnblur(BlurStateChangedReason.DetectedPresence);
                    }
                }
            });
        }

        private void GotoUnblur(BlurStateChangedReason reason)
        {
            // For example, after a blur caused by UserLookedAwayOnPeeker the timeout is zero;
            // otherwise it is GotoPresenceTimeout in seconds. The reason is then cleared, so the
            // next unblur uses the normal timeout again.
            TimeSpan timeout = _latestGotoBlurReason == BlurStateChangedReason.UserLookedAwayOnPeeker ? TimeSpan.Zero : TimeSpan.FromSeconds(_userSettings.Security.Peeker.GotoPresenceTimeout);
            _latestGotoBlurReason = BlurStateChangedReason.Unknown;
            _blurStateManager.PeekerUnBlur(reason, timeout);
        }

        private void GotoBlur(BlurStateChangedReason reason, TimeSpan blurTimeout)
        {
            // The state manager applies the timeout and raises Blur, which reaches BlurScreen,
            // when it decides to blur.
            _blurStateManager.PeekerBlur(reason, blurTimeout);
        }

        private void OnSessionLockedChanged(object sender, bool e)
        {
            _actionQueue.Add(() =>
            {

                // Reads the watcher's current lock state when the action runs, not the event
                // argument.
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
            // Queued like the other session events, so it runs in order with earlier state-manager
            // actions.
            _actionQueue.Add(() => _blurStateManager.SessionEnded());
        }

        protected override void OnHalt()
        {
            // The queue is reset before teardown; OnRun re-initializes it with Init.
            _actionQueue.Reset();
            _peekerBlurManager.SetPeekerFacesVisible(false);
            _peekerNotificationShowing = false;
            _presenceAggregator.Stop();
            _blurStateManager.Halt();
            // Records how long the feature was running, measured by the session duration.
            _statisticsRecorder.Record("peeker.blur.disabled", _sessionDuration.StartNewSession().TotalSeconds);
            _sessionWatcher.SessionIsLockedChanged -= OnSessionLockedChanged;
            _sessionWatcher.SessionEnding -= OnSessionEnding;
            _peekerSubscription.Data -= OnPeekerData;
        }

        protected override void OnRun()
        {
            // The queue must be ready before any handler attached below can enqueue work.
            _actionQueue.Init();
            _peekerBlurManager.SetPeekerFacesVisible(true);
            SetupPresenceAggregator();
            _presenceAggregator.Start();
            _sessionWatcher.SessionEnding += OnSessionEnding;
            _sessionWatcher.SessionIsLockedChanged += OnSessionLockedChanged;
            _peekerSubscription.Data += OnPeekerData;
            // Runs last, once all inputs are wired, starting from the current lock and snooze
            // state.
            _blurStateManager.Run(_sessionWatcher.SessionIsLocked, IsSnoozed);
        }

        private void SetupPresenceAggregator()
        {
            // Stops the previous aggregator, if any, before replacing it.
            _presenceAggregator?.Stop();

            // The Bluetooth proximity stream is included only when the device reports that
            // capability; otherwise the list is empty. HID input is polled every
            // CheckInputIntervalMs, and the user counts as absent after BlurScreenTimeout seconds
            // without input, for example 500 ms and 60 s. Reports arrive in OnAggregatedPresence.
            _presenceAggregator = _presenceAggregatorFactory.Create(
                _trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.BluetoothPresenceProximity) ?
                new List<StreamType> { StreamType.BluetoothPresenceProximity } : new List<StreamType> {}
                , new HidStatusProviderData
                {
                    CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs),
                    InputPresentToAbsentTime = TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenTimeout)
                }
                , OnAggregatedPresence
            );
        }
    }
}
