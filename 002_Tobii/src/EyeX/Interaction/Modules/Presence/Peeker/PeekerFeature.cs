/*
 * Turns the peeker stream, a presence aggregator and session events into privacy-blur actions on
 * screen. Every callback posts its work to the action queue, so state changes and reads of the
 * shared fields run in queue order rather than on the stream threads. PrivacyBlurStateManager
 * decides the transitions and raises events, which this class turns into blur-manager requests,
 * statistics, a window lock and a FaceId state subscription. OnRun wires the aggregator, session
 * handlers and peeker handler, and OnHalt unwires them. A settings change rebuilds the aggregator
 * while running, and an aggregator error suspends peeker handling until a later non-error update
 * resumes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker;

/// <summary>
/// A runnable feature named "Peeker"; the snooze handler goes to the base class, which supplies
/// IsRunning, IsSuspended, IsSnoozed, Suspend and Resume.
/// </summary>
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
    private readonly IActionQueue _actionQueue;
    private readonly ITimeProvider _timeProvider;
    private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
    private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

    private readonly SettingsUpdateHandler _settingsUpdateHandler;

    private readonly PeekerStreamSettings _peekerStreamSettings;
    private readonly PrivacyBlurStateManager _blurStateManager;
    /// <summary>
    /// The TimeSpan returned by StartNewSession is recorded in seconds with each blur-activated,
    /// blur-unactivated and blur-disabled statistic.
    /// </summary>
    private readonly AtomicSessionDuration _sessionDuration;
    private readonly IPeekerSubscription _peekerSubscription;

    /// <summary>
    /// Built in SetupPresenceAggregator from OnRun, and rebuilt on each settings update while
    /// running; BlurScreen and OnHalt use it without a null check.
    /// </summary>
    private IPresenceAggregator _presenceAggregator;
    /// <summary>
    /// Used by ShouldTick to throttle Tick to at most once per TimerTickInterval.
    /// </summary>
    private MonotonicTimestamp _lastTickTimestamp;
    private bool _doBlurWhenPresent;
    private IFaceIdStateSubscription _faceIdStateSubscription;
    /// <summary>
    /// Holds the latest FaceIdStatus as an integer. The stream callback stores it and the queued
    /// action reads it, so several updates before execution all apply the newest status.
    /// </summary>
    private readonly AtomicLong _faceIdStatus;
    private bool _ignoreDisplayRequiredFlag;
    private bool _peekerPresenceMapEnabled;
    private bool _peekerPresenceMapActive;
    private bool _peekerNotificationShowing;
    /// <summary>
    /// Set only when BlurScreen actually requests a blur, and read and reset by GotoUnblur to
    /// choose the unblur timeout.
    /// </summary>
    private BlurStateChangedReason _latestGotoBlurReason;

    protected override string FeatureName => "Peeker";

    public PeekerFeature(
        IStreamManager streamManager,
        IUserSettings userSettings,
        ISessionWatcher sessionWatcher,
        IDisplayRequiredFlag displayRequiredFlag,
        IMonitorPowerController monitorPowerController,
        IFaceIdFeature faceIdFeature,
        IStatisticsRecorder statisticsRecorder,
        IPeekerBlurManager peekerBlurManager,
        ITimerFactory timerFactory,
        IActionQueue actionQueue,
        ISnoozeHandler snoozeHandler,
        ITimeProvider timeProvider,
        IPresenceAggregatorFactory presenceAggregatorFactory,
        ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider
        ) : base(snoozeHandler)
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

        // Seeding with the construction time makes the first Tick wait a full TimerTickInterval.
        _lastTickTimestamp = _timeProvider.Timestamp;

        _peekerStreamSettings = new PeekerStreamSettings();

        // The stream is subscribed here, but OnPeekerData is attached only in OnRun or on resume
        // after an aggregator error.
        _peekerSubscription =
            _streamManager.Subscribe(StreamType.Peeker, null, _peekerStreamSettings) as IPeekerSubscription;

        // The state manager's events are routed to the handlers below; IsSnoozable is set false
        // here.
        _blurStateManager = new PrivacyBlurStateManager(userSettings.Security.BlurScreen, _faceIdFeature, _timerFactory, _actionQueue, _displayRequiredFlag);
        _blurStateManager.Blur += Blur;
        _blurStateManager.FastUnBlur += FastUnBlur;
        _blurStateManager.SmoothUnBlur += SmoothUnBlur;
        _blurStateManager.LockSession += LockSession;
        _blurStateManager.DisplayUnknownFaceAlert += DisplayUnknownFaceAlert;
        _blurStateManager.BlurDelayed += BlurDelayed;
        _blurStateManager.IsSnoozable = false;

        _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);

        // The start value is cast back to FaceIdStatus only when a queued FaceId update runs after
        // a status has been stored.
        _faceIdStatus = new AtomicLong(0);
    }

    /// <summary>
    /// Drops the FaceId subscription and presence map first, so state updates stop arriving once
    /// the screen is unblurring, then records the blurred duration with the reason.
    /// </summary>
    private void UnblurScreen(bool animate, BlurStateChangedReason reason)
    {
        this.LogInfo("Peeker unblur request");

        UnsubscribeFromFaceId();
        _peekerBlurManager.RequestPeekerUnblurScreen();
        _statisticsRecorder.Record("peeker.blur.unactivated", _sessionDuration.StartNewSession().TotalSeconds, reason);
    }

    /// <summary>
    /// Does nothing while the FaceId feature is not running, so no presence map is shown and no
    /// FaceId state is fed to the state manager.
    /// </summary>
    private void SubscribeToFaceId()
    {
        if (!_faceIdFeature.IsRunning)
        {
            return;
        }

        if (_peekerPresenceMapEnabled)
        {
            this.LogInfo("Activating presence map");
            _peekerBlurManager.SetPresenceMapVisible(true);
            _statisticsRecorder.Record("peeker.presencemap.shown");
            _peekerPresenceMapActive = true;
        }

        this.LogInfo("Subscribing to FaceId status notifications");
        // The subscription object is created once and reused; later calls only reattach the
        // handler.
        _faceIdStateSubscription ??= _streamManager.Subscribe(StreamType.FaceIdState, null, null) as IFaceIdStateSubscription;
        _faceIdStateSubscription.Data += OnFaceIdStatusChanged;
    }

    /// <summary>
    /// Detaches the handler but keeps the subscription object for SubscribeToFaceId to reuse, and
    /// hides the presence map only if SubscribeToFaceId showed it.
    /// </summary>
    private void UnsubscribeFromFaceId()
    {
        if (_faceIdStateSubscription == null)
        {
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

    /// <summary>
    /// Runs on the state manager's Blur event, and only acts if the manager is already in Blurred
    /// or BlurredWithFaceId.
    /// </summary>
    private void BlurScreen(BlurStateChangedReason reason)
    {
        if (_blurStateManager.CurrentStateId != PrivacyBlurState.Blurred
            && _blurStateManager.CurrentStateId != PrivacyBlurState.BlurredWithFaceId)
        {
            return;
        }

        // If the aggregator still reports user activity, the blur is cancelled by sending the
        // manager back to Normal with reason HidInput.
        if (_presenceAggregator.IsUserActive())
        {
            _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
            return;
        }

        _peekerBlurManager.RequestPeekerBlurScreen();
        // Remembering the reason lets GotoUnblur unblur at once after a blur caused by
        // UserLookedAwayOnPeeker.
        _latestGotoBlurReason = reason;
        this.LogInfo("Requested peeker blur");
        _statisticsRecorder.Record("peeker.blur.activated", _sessionDuration.StartNewSession().TotalSeconds, reason);
        SubscribeToFaceId();
    }

    private void BlurDelayed(object sender, EventArgs e)
    {
        _statisticsRecorder.Record("peeker.blur.aborted", EyeXInteractionStatisticsKeys.BlurFailureReason.DisplayFlag);
    }

    /// <summary>
    /// Runs on the FaceId stream's thread: null data or a null status counts as Unknown, and the
    /// value is stored before the update is queued.
    /// </summary>
    private void OnFaceIdStatusChanged(object sender, FaceIdStateData data)
    {
        var faceIdStatus = data?.Status ?? FaceIdStatus.Unknown;

        _faceIdStatus.Set((int)faceIdStatus);
        this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {faceIdStatus} (queuing)");
        _actionQueue.Add(UpdateStateManagerWithFaceIdStatus);
    }

    private void UpdateStateManagerWithFaceIdStatus()
    {
        var faceIdStatus = (FaceIdStatus)_faceIdStatus.Get();
        this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {faceIdStatus} (execution)");

        // Any other FaceIdStatus value leaves the state manager unchanged.
        switch (faceIdStatus)
        {
            case FaceIdStatus.Recognized:
                // The timeout is GotoPresenceTimeout in seconds, e.g. a setting of 2 gives
                // TimeSpan.FromSeconds(2).
                _blurStateManager.FaceIdStatusRecognized(TimeSpan.FromSeconds(_userSettings.Security.Peeker.GotoPresenceTimeout));
                break;
            case FaceIdStatus.NotRecognized:
                _blurStateManager.FaceIdStatusUnrecognized();
                break;
            case FaceIdStatus.Unknown:
                _blurStateManager.FaceIdStatusUnknown();
                break;
        }
    }

    private void DisplayUnknownFaceAlert(object sender, EventArgs e)
    {
        // The alert is shown only when blurring while present (Security.Peeker.WhenPresent) is
        // off.
        if (!_doBlurWhenPresent)
        {
            _peekerBlurManager.ShowPeekerUnknownFaceAlert();
        }
    }

    private void LockSession(object sender, EventArgs e)
    {
        this.LogInfo("Windows is going to be locked");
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

    private void Blur(object sender, BlurStateChangedEventArgs e)
    {
        BlurScreen(e.Reason);
    }

    /// <summary>
    /// Copies the peeker settings into fields read by the queued handlers, and returns a completed
    /// task because all the work is synchronous.
    /// </summary>
    private Task UpdateSettings(IUserSettings userSettings)
    {
        _doBlurWhenPresent = userSettings.Security.Peeker.WhenPresent;

        // The aggregator is rebuilt and restarted while running, so a changed BlurScreenTimeout
        // takes effect at once.
        if (IsRunning)
        {
            SetupPresenceAggregator();
            _presenceAggregator.Start();
        }

        _peekerPresenceMapEnabled = userSettings.Security.PeekerMap.Enabled;
        // Reads from the _userSettings field, not the userSettings parameter.
        _peekerStreamSettings.ExitCollaborationStateTimeout(TimeSpan.FromSeconds(_userSettings.Security.Peeker.ExitCollaborationStateTimeout));

        _blurStateManager.IgnoreDisplayRequiredFlag = userSettings.Security.Peeker.IgnoreDisplayRequiredFlag;
        // Kept in this class as well as in the state manager because Tick and OnPeekerData check
        // the flag themselves.
        _ignoreDisplayRequiredFlag = userSettings.Security.Peeker.IgnoreDisplayRequiredFlag;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Queued so it runs in order with the peeker handlers. Present input with Hid among the
    /// senders is passed on as HID input before any error is handled.
    /// </summary>
    private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
    {
        _actionQueue.Add(() =>
        {
            if (aggregatedPresenceInfo.Status == GenericPresenceInfo.PresenceStatus.Present
                && aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Hid))
            {
                _blurStateManager.HidInput();
            }

            if (aggregatedPresenceInfo.Error)
            {
                // The IsSuspended checks make repeated error or recovery updates idempotent, so
                // the peeker handler is detached or attached only once.
                if (IsSuspended)
                {
                    return;
                }

                Suspend();

                _peekerSubscription.Data -= OnPeekerData;

                // A blur that is still pending is cancelled, because without peeker data it could
                // not be confirmed.
                if (_blurStateManager.CurrentStateId == PrivacyBlurState.PendingBlur)
                {
                    _blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.Unknown);
                }

                // An empty Peekers array clears the faces handed to the blur manager and updates
                // the notification state at once, without waiting for the tick interval.
                Tick(new PeekerData { Peekers = Array.Empty<Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace.FaceData>() });
            }
            else
            {
                if (IsSuspended)
                {
                    Resume();

                    _peekerSubscription.Data += OnPeekerData;
                }
            }
        });
    }

    /// <summary>
    /// With TimerTickInterval 1 and the last tick at 10.0 s, a call at 10.4 s returns false and one
    /// at 11.0 s returns true and moves the stamp to 11.0 s. Duration() makes the gap positive if
    /// the timestamps are out of order.
    /// </summary>
    private bool ShouldTick()
    {
        var timestamp = _timeProvider.Timestamp;
        if ((timestamp - _lastTickTimestamp).Duration() < TimeSpan.FromSeconds(_userSettings.Security.Peeker.TimerTickInterval))
        {
            return false;
        }

        _lastTickTimestamp = timestamp;

        return true;
    }

    /// <summary>
    /// Notification statistics are recorded only when the showing state changes while the
    /// display-required flag is not counted, but the state is always updated. While that flag
    /// counts, the blur manager gets no faces.
    /// </summary>
    private void Tick(PeekerData peekerData)
    {
        var displayRequiredFlagIsSet = !_ignoreDisplayRequiredFlag
                                       && _displayRequiredFlag.IsSet;

        if (peekerData.HasPeekers)
        {
            if (!_peekerNotificationShowing
                && !displayRequiredFlagIsSet)
            {
                _statisticsRecorder.Record("peeker.notification.shown");
                this.LogInfo("Peeker detected notification shown.");
            }

            _peekerNotificationShowing = true;
        }
        else
        {
            if (_peekerNotificationShowing
                && !displayRequiredFlagIsSet)
            {
                _statisticsRecorder.Record("peeker.notification.removed");
                this.LogInfo("Peeker not detected notification removed.");
            }

            _peekerNotificationShowing = false;
        }

        _peekerBlurManager.SetFaceData(displayRequiredFlagIsSet ? Array.Empty<Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace.FaceData>() : peekerData.Peekers);
    }

    /// <summary>
    /// Queued per frame. Checks run in this order: suspended, throttled tick, display-required
    /// flag, no faces, then blur or unblur decisions, so the flag and missing faces block decisions
    /// but not the tick.
    /// </summary>
    private void OnPeekerData(object sender, PeekerData peekerData)
    {
        _actionQueue.Add(() =>
        {
            if (IsSuspended)
            {
                return;
            }

            if (ShouldTick())
            {
                Tick(peekerData);
            }

            if (!_ignoreDisplayRequiredFlag
                && _displayRequiredFlag.IsSet)
            {
                return;
            }

            if (!peekerData.HasFaces)
            {
                return;
            }

            // When not collaborating, the first matching case wins: looked away with peekers,
            // turned toward a peeker, peekers with WhenPresent on, then plain presence.
            if (!peekerData.IsCollaborating)
            {
                if (peekerData.UserLookedAwayButStillTracking && peekerData.HasPeekers)
                {
                    GotoBlur(BlurStateChangedReason.UserLookedAwayButStillTracking, TimeSpan.FromSeconds(_userSettings.Security.Peeker.UserTurnedAwayTimeout));
                    return;
                }

                if (peekerData.UserTurnedAroundAndFaceSwitchedToPeeker)
                {
                    // A zero timeout asks for an immediate blur when the user's face has switched
                    // to a peeker.
                    GotoBlur(BlurStateChangedReason.UserLookedAwayOnPeeker, TimeSpan.Zero);
                    return;
                }

                if (_doBlurWhenPresent && peekerData.HasPeekers)
                {
                    GotoBlur(BlurStateChangedReason.AutoBlurOnPeeker, TimeSpan.FromSeconds(_userSettings.Security.Peeker.PeekersDetectedTimeout));
                    return;
                }

                if (peekerData.UserIsPresent)
                {
                    GotoUnblur(BlurStateChangedReason.DetectedPresence);
                    return;
                }
            }

            else if (peekerData.UserIsPresent)
            {
                GotoUnblur(BlurStateChangedReason.DetectedPresence);
                return;
            }
        });
    }

    /// <summary>
    /// After a blur caused by UserLookedAwayOnPeeker the unblur timeout is zero, otherwise
    /// GotoPresenceTimeout seconds. The reason is reset, so only the first unblur after such a blur
    /// is immediate.
    /// </summary>
    private void GotoUnblur(BlurStateChangedReason reason)
    {
        var timeout = _latestGotoBlurReason == BlurStateChangedReason.UserLookedAwayOnPeeker
            ? TimeSpan.Zero
            : TimeSpan.FromSeconds(_userSettings.Security.Peeker.GotoPresenceTimeout);

        _latestGotoBlurReason = BlurStateChangedReason.Unknown;
        _blurStateManager.PeekerUnBlur(reason, timeout);
    }

    private void GotoBlur(BlurStateChangedReason reason, TimeSpan blurTimeout)
    {
        _blurStateManager.PeekerBlur(reason, blurTimeout);
    }

    private void OnSessionLockedChanged(object sender, bool e)
    {
        _actionQueue.Add(() =>
        {
            // The lock state is read from the watcher when the action runs, not from the event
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
        _actionQueue.Add(() =>
            {
                _blurStateManager.SessionEnded();
            }
        );
    }

    /// <summary>
    /// Undoes OnRun after resetting the action queue first, then hides the faces, stops the
    /// aggregator and the state manager, and records how long the current blur state lasted.
    /// </summary>
    protected override Task OnHalt()
    {
        _actionQueue.Reset();
        _peekerBlurManager.SetPeekerFacesVisible(false);
        _peekerNotificationShowing = false;

        _presenceAggregator.Stop();
        _blurStateManager.Halt();
        _statisticsRecorder.Record("peeker.blur.disabled", _sessionDuration.StartNewSession().TotalSeconds);

        _sessionWatcher.SessionIsLockedChanged -= OnSessionLockedChanged;
        _sessionWatcher.SessionEnding -= OnSessionEnding;

        _peekerSubscription.Data -= OnPeekerData;

        return Task.CompletedTask;
    }

    /// <summary>
    /// The queue is initialised before any handler that posts to it is attached. The state manager
    /// starts last, with the current lock and snooze state.
    /// </summary>
    protected override Task OnRun()
    {
        _actionQueue.Init();
        _peekerBlurManager.SetPeekerFacesVisible(true);

        SetupPresenceAggregator();
        _presenceAggregator.Start();

        _sessionWatcher.SessionEnding += OnSessionEnding;
        _sessionWatcher.SessionIsLockedChanged += OnSessionLockedChanged;

        _peekerSubscription.Data += OnPeekerData;

        _blurStateManager.Run(_sessionWatcher.SessionIsLocked, IsSnoozed);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stops any previous aggregator before replacing it. The Presence stream is included only when
    /// the device reports the Presence capability, otherwise the aggregator gets an empty list.
    /// </summary>
    private void SetupPresenceAggregator()
    {
        _presenceAggregator?.Stop();

        var capabilities = _trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.Presence)
            ? [StreamType.Presence]
            : new List<StreamType>();

        // CheckInputIntervalMs is in milliseconds and BlurScreenTimeout in seconds, e.g. 500 and
        // 30 give 0.5 s and 30 s.
        _presenceAggregator = _presenceAggregatorFactory.Create(
            capabilities,
            new HidStatusStreamSettings
            {
                CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs),
                InputPresentToAbsentTime = TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenTimeout)
            },
            OnAggregatedPresence);
    }
}
