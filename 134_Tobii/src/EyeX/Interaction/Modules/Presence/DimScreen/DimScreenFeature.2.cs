/*
 * Dims every screen after the user has been away for a configured time and restores full
 * brightness when the user returns. Presence comes from one of two presence streams plus HID input
 * activity; the latest values are stored under a shared lock and combined into one present or
 * absent decision. Being absent starts a throttled countdown; when it fires, the dim conditions
 * are checked again, and a refused dim starts a new countdown. Being present, a session change, a
 * display settings change, or the monitor turning on or off sets the brightness back to full.
 * Completed brightness changes are recorded as statistics, and a completed undim can show an
 * onboarding notification.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    using System;
    using System.Linq;
    using Tobii.EyeX.Interaction.Core;
    using Tobii.EyeX.Interaction.Core.Snooze;
    using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications;
    using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
    using Tobii.EyeX.Interaction.Core.Presence;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Foundation.Streams;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
    using Tobii.EyeX.Interaction.Settings.Framework;
    using Tobii.Tech.NETCommon.Displays;
    using Tobii.Tech.NETCommon.Logging;
    using Tobii.Tech.NETCommon.Logging.Statistics;
    using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
    using Tobii.Tech.NETCommon.Threading;
    using Tobii.Tech.NETCommon.Timing;
    using Tobii.Tech.NETCommon.TrackingDevice.API;
    using GenericPresenceStatus = Tobii.EyeX.Interaction.Core.Presence.GenericPresence.GenericPresenceStatus;

    /// <summary>
    /// Dims the screens when the user is away. Does not dim when the display is off or dimmed.
    /// </summary>
    public class DimScreenFeature : RunnableBase
    {
        /// <summary>
        /// Seconds taken off the configured timeout. For example, a 10 s setting schedules the dim
        /// after 9.5 s.
        /// </summary>
        private const double _presenceSignalLatencyMargin = 0.5;
        private readonly IUserSettings _userSettings;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IPresenceHandler _presenceHandler;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly INotificationLauncher _notificationLauncher;
        private readonly IHidStatusProvider _hidStatusProvider;
        private readonly IScreenDimmer _screenDimmer;
        private readonly IAvailabilityControllerExtensionsWrapper _availabilityController;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IScreenManager _screenManager;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Holds the pending dim. It is reset before every new trigger and whenever the user counts
        /// as present or presence becomes unknown.
        /// </summary>
        private readonly ThrottledInvoker _delayedDimInvoker;
        /// <summary>
        /// Guards _monitorDisplayState. TryDimScreen takes this lock first and then
        /// _presentChangedLock, so no code may take this lock while it holds _presentChangedLock.
        /// </summary>
        private readonly object _powerStatusLock = new object();
        private MonitorDisplayState _monitorDisplayState;

        /// <summary>
        /// Guards the two latest presence inputs below, so each presence decision reads a
        /// consistent pair.
        /// </summary>
        private readonly object _presentChangedLock = new object();
        private GenericPresenceStatus _latestGenericPresenceStatus;
        private bool _latestHidActivityStatus;

        /// <summary>
        /// Start of the current dim or undim period. NewDimOrUndimSession measures from here and
        /// then moves it forward.
        /// </summary>
        private MonotonicTimestamp _lastDimmingEvent;
        private bool _ignoreDisplayRequiredFlag;
        /// <summary>
        /// Atomic because session events write it and brightness completion callbacks read it.
        /// </summary>
        private AtomicBool _sessionLocked;

        /// <summary>
        /// Read again on each use, so a settings or device capability change affects the next
        /// countdown, log line and statistic.
        /// </summary>
        private double DimTimeout
        {
            get
            {
                // A device with the PresenceImplicitBeamInState capability uses the
                // presence-specific timeout; any other device uses the general one. Example: a 30
                // s setting gives 29.5.
                return (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.PresenceImplicitBeamInState) ?
                        _userSettings.Presence.DimScreen.DimScreenPresenceTimeoutS :
                        _userSettings.Presence.DimScreen.DimScreenTimeoutS) - _presenceSignalLatencyMargin;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimScreenFeature"/> class. 
        /// </summary>
        /// <param name="userSettings">
        /// The user settings.
        /// </param>
        /// <param name="powerSettingsWatcher">
        /// The power settings watcher.
        /// </param>
        /// <param name="statisticsRecorder">
        /// The statistics recorder.
        /// </param>
        /// <param name="displayRequiredFlag">
        /// The display required flag.
        /// </param>
        /// <param name="sessionWatcher">
        /// The session watcher.
        /// </param>
        /// <param name="notificationLauncher">
        /// The notification launcher.
        /// </param>
        /// <param name="hidStatusProvider">
        /// The hid Status Provider.
        /// </param>
        /// <param name="presenceHandler">
        /// The presence handler.
        /// </param>
        /// <param name="screenDimmer">
        /// The screen dimmer.
        /// </param>
        /// <param name="timerFactory">
        /// The timer factory.
        /// </param>
        /// <param name="availabilityController">
        /// The availability controller.
        /// </param>
        /// <param name="trackingDeviceCapabilityProvider">
        /// The tracking device capability provider.
        /// </param>
        /// <param name="screenManager">
        /// The screen manager.
        /// </param>
        public DimScreenFeature(
            IUserSettings userSettings,
            IPowerSettingsWatcher powerSettingsWatcher,
            IStatisticsRecorder statisticsRecorder,
            IDisplayRequiredFlag displayRequiredFlag,
            ISessionWatcher sessionWatcher,
            INotificationLauncher notificationLauncher,
            IHidStatusProvider hidStatusProvider,
            IPresenceHandler presenceHandler,
            IScreenDimmer screenDimmer,
            ITimerFactory timerFactory,
            IAvailabilityControllerExtensionsWrapper availabilityController,
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            IScreenManager screenManager)
            : base((ISnoozeHandler)null)
        {
            this._userSettings = userSettings;
            this._powerSettingsWatcher = powerSettingsWatcher;
            this._statisticsRecorder = statisticsRecorder;
            this._displayRequiredFlag = displayRequiredFlag;
            this._sessionWatcher = sessionWatcher;
            this._notificationLauncher = notificationLauncher;
            this._hidStatusProvider = hidStatusProvider;
            this._screenDimmer = screenDimmer;
            this._availabilityController = availabilityController;
            this._trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            this._screenManager = screenManager;
            // Keeps only the time source; the factory itself is passed on to the throttled invoker
            // below.
            this._timeProvider = timerFactory.TimeProvider;
            // Seeded here and read again in OnRun, because the lock state can change between
            // construction and start.
            this._sessionLocked = new AtomicBool(this._sessionWatcher.SessionIsLocked);
            this._presenceHandler = presenceHandler;
            this._delayedDimInvoker = new ThrottledInvoker(timerFactory);
        }

        /// <summary>
        /// Gets the feature name
        /// </summary>
        protected override string FeatureName => "Dim screen";

        /// <summary>
        /// The feature is started
        /// </summary>
        protected override void OnRun()
        {
            this._sessionLocked.Set(this._sessionWatcher.SessionIsLocked);
            this._sessionWatcher.SessionIsLockedChanged += this.OnSessionSwitch;
            this._sessionWatcher.SessionEnding += this.OnSessionEnding;

            // Fade durations are set before the dimmer is synchronized, and OnUserSettingsUpdated
            // below sets them again.
            this._screenDimmer.FadeInDuration = this._userSettings.Presence.DimScreen.UniformDimDurationFadeIn;
            this._screenDimmer.FadeOutDuration = this._userSettings.Presence.DimScreen.UniformDimDurationFadeOut;
            this._screenDimmer.BrightnessChangeFinished += this.OnBrightnessChangeFinished;
            this._screenDimmer.BrightnessScreenChangeFinished += this.OnScreenBrightnessChangeFinished;
            this._screenDimmer.Synchronize();

            // Applies the current monitor state before subscribing to changes. If the monitor is
            // On or Off, this also restores full brightness at start.
            this.OnMonitorDisplayStateStatusChanged(this._powerSettingsWatcher.MonitorDisplayState);
            this._powerSettingsWatcher.MonitorDisplayStateChanged += this.OnMonitorDisplayStateStatusChanged;
            this._monitorDisplayState = this._powerSettingsWatcher.MonitorDisplayState;

            this._userSettings.SettingsUpdated += this.OnUserSettingsUpdated;
            // A null argument is accepted because the handler does not read it. This call pushes
            // settings to the dimmer and the HID provider, and it is the only point in OnRun that
            // subscribes to a presence stream.
            this.OnUserSettingsUpdated(this, null);
            this._hidStatusProvider.UserIsActiveChanged += this.OnUserIsActiveFromHidChanged;
            // Starts the first dim or undim period, which is later measured on halt or on the
            // first completed brightness change.
            this._lastDimmingEvent = this._timeProvider.Timestamp;
            this._screenManager.DisplaySettingsChanged += this.OnDisplaySettingsChanged;
        }

        /// <summary>
        /// The feature is stopped
        /// </summary>
        protected override void OnHalt()
        {
            // Drops any pending dim first, so the countdown cannot set a dim brightness during
            // teardown.
            this._delayedDimInvoker.Reset();
            this._screenManager.DisplaySettingsChanged -= this.OnDisplaySettingsChanged;
            this._screenDimmer.Reset();
            this._screenDimmer.BrightnessChangeFinished -= this.OnBrightnessChangeFinished;
            this._screenDimmer.BrightnessScreenChangeFinished -= this.OnScreenBrightnessChangeFinished;

            this._sessionWatcher.SessionIsLockedChanged -= this.OnSessionSwitch;
            this._sessionWatcher.SessionEnding -= this.OnSessionEnding;

            this.UnsubscribeFromPresenceStreams();

            // Records how long the feature has been in its current dim or undim period when it is
            // disabled.
            this._statisticsRecorder.Record("powerpresence.dimscreen.disabled", this.NewDimOrUndimSession().TotalSeconds);

            this._powerSettingsWatcher.MonitorDisplayStateChanged -= this.OnMonitorDisplayStateStatusChanged;
            this._hidStatusProvider.UserIsActiveChanged -= this.OnUserIsActiveFromHidChanged;
            this._userSettings.SettingsUpdated -= this.OnUserSettingsUpdated;
        }

        /// <summary>
        /// Can run on the power watcher's thread. The state write is locked so TryDimScreen sees
        /// either the old or the new state.
        /// </summary>
        private void OnMonitorDisplayStateStatusChanged(MonitorDisplayState monitorDisplayState)
        {
            lock (_powerStatusLock)
            {
                this.LogDebug($"Monitor Power Status changed to: {monitorDisplayState}");
                this._monitorDisplayState = monitorDisplayState;
            }

            // Only On and Off restore brightness. A Dimmed state is only stored, and it blocks
            // further dims in TryDimScreen.
            if (monitorDisplayState == MonitorDisplayState.On || monitorDisplayState == MonitorDisplayState.Off)
            {
                this.UnDimScreen();
            }
        }

        /// <summary>
        /// Picks exactly one presence stream, except with an unrecognized high privacy mode, where
        /// none is attached and only HID activity drives dimming.
        /// </summary>
        private void SubscribeToPresenceStreams()
        {
            // If presence is available, the Presence stream is used unless blur, the high privacy
            // mode availability and its setting are all enabled with mode 2. In that case
            // UserPresence is used. When presence is not available, UserPresence is always used.
            if (_presenceHandler.IsPresenceAvailable)
            {
                if (_userSettings.Security.BlurScreen.Enabled
                    && _availabilityController.IsEnabled<HighPrivacyModeSettings>()
                    && _userSettings.Security.BlurScreen.HighPrivacyMode.Enabled)
                {
                    switch (_userSettings.Security.BlurScreen.HighPrivacyMode.Mode)
                    {
                        case 0:
                            this.LogInfo("Subscribing to Presence");
                            _presenceHandler.Presence += OnPresenceChanged;
                            break;
                        case 1:
                            this.LogInfo("Subscribing to Presence");
                            _presenceHandler.Presence += OnPresenceChanged;
                            break;
                        case 2:
                            this.LogInfo("Subscribing to UserPresence");
                            _presenceHandler.UserPresence += OnUserPresenceChanged;
                            break;
                        default:
                            this.LogError($"{nameof(DimScreenFeature)}: unidentified high privacy mode setting value '{_userSettings.Security.BlurScreen.HighPrivacyMode.Mode}'");
                            break;
                    }
                }
                else
                {
                    this.LogInfo("Subscribing to Presence");
                    _presenceHandler.Presence += OnPresenceChanged;
                }
            }
            else
            {
                this.LogInfo("Subscribing to UserPresence");
                _presenceHandler.UserPresence += OnUserPresenceChanged;
            }
        }

        /// <summary>
        /// Removes both handlers regardless of which one was attached, so resubscribing after a
        /// settings change never leaves both attached.
        /// </summary>
        private void UnsubscribeFromPresenceStreams()
        {
            this.LogInfo(nameof(DimScreenFeature) + " Unsubscribing from presence");
            _presenceHandler.Presence -= OnPresenceChanged;
            _presenceHandler.UserPresence -= OnUserPresenceChanged;
        }

        /// <summary>
        /// Both stream handlers convert to GenericPresenceStatus and funnel into the same locked
        /// update, so only the most recent report from either stream counts.
        /// </summary>
        private void OnPresenceChanged(object sender, PresenceStatus presence)
        {
            this.LogDebug($"{nameof(DimScreenFeature)} Presence changed to {presence} (queuing)");
            this.GenericPresenceChangedTo(presence.ToGenericPresenceStatus());
        }

        private void OnUserPresenceChanged(object sender, UserPresenceStatus userPresence)
        {
            this.LogDebug($"{nameof(DimScreenFeature)} UserPresence changed to {userPresence} (queuing)");
            this.GenericPresenceChangedTo(userPresence.ToGenericPresenceStatus());
        }

        /// <summary>
        /// Active HID input overrides any presence report in the decisions below.
        /// </summary>
        private void OnUserIsActiveFromHidChanged(object sender, bool isActive)
        {
            lock (_presentChangedLock)
            {
                this.LogDebug($"{nameof(DimScreenFeature)} UserActive status from HID changed to {isActive}");
                this._latestHidActivityStatus = isActive;
                this.UpdateAggregatedPresenceState();
            }
        }

        /// <summary>
        /// The callers hold no lock, so this method takes _presentChangedLock before storing the
        /// status and evaluating presence.
        /// </summary>
        private void GenericPresenceChangedTo(GenericPresenceStatus presenceStatus)
        {
            lock (_presentChangedLock)
            {
                this.LogDebug($"Generic Presence State changed to {presenceStatus}");
                this._latestGenericPresenceStatus = presenceStatus;
                this.UpdateAggregatedPresenceState();
            }
        }

        /// <summary>
        /// Callers must hold _presentChangedLock. Active HID input or a near or present status
        /// cancels the countdown and undims. Not present, or in range with a single display device,
        /// restarts the countdown. Unknown only cancels a pending dim and leaves the brightness as
        /// it is.
        /// </summary>
        private void UpdateAggregatedPresenceState()
        {
            if (this._latestHidActivityStatus)
            {
                this.OnUserPresent();
            }
            else
            {
                switch (this._latestGenericPresenceStatus)
                {
                    case GenericPresenceStatus.NearState:
                    case GenericPresenceStatus.UserPresent:
                        this.OnUserPresent();
                        break;
                    case GenericPresenceStatus.UserInDetectionRange:
                        // With two display devices, 2 > 1, so a user in detection range counts as
                        // present. With one device, the same status starts the dim countdown.
                        if (this._screenManager.DisplayDevices.Count() > 1)
                        {
                            this.OnUserPresent();
                        }
                        else
                        {
                            this.OnUserNotPresent();
                        }

                        break;
                    case GenericPresenceStatus.UserNotPresent:
                        this.OnUserNotPresent();
                        break;
                    case GenericPresenceStatus.Unknown:
                        this.LogDebug("GenericPresenceStatus.Unknown received, dimming canceled = " + this._delayedDimInvoker.IsRunning);
                        this._delayedDimInvoker.Reset();
                        break;
                    default:
                        // A status value outside the handled cases throws while the caller still
                        // holds _presentChangedLock.
                        throw new ArgumentOutOfRangeException(nameof(GenericPresenceStatus));
                }
            }
        }

        /// <summary>
        /// Called on start and on every settings change. It updates the dimmer fades, the HID input
        /// timing and the display-required override.
        /// </summary>
        private void OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            this._screenDimmer.FadeInDuration = this._userSettings.Presence.DimScreen.UniformDimDurationFadeIn;
            this._screenDimmer.FadeOutDuration = this._userSettings.Presence.DimScreen.UniformDimDurationFadeOut;
            this._hidStatusProvider.CheckInputInterval = TimeSpan.FromMilliseconds(this._userSettings.Presence.PresenceAggregator.CheckInputIntervalMs);
            this._hidStatusProvider.InputPresentToAbsentTime = TimeSpan.FromMilliseconds(this._userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs);
            this._ignoreDisplayRequiredFlag = this._userSettings.Presence.DimScreen.IgnoreDisplayRequiredFlag;

            // Unsubscribing first keeps a repeated settings update from attaching the same handler
            // twice. Resubscribing makes the stream choice follow the current high privacy mode
            // setting.
            this.UnsubscribeFromPresenceStreams();
            this.SubscribeToPresenceStreams();
        }

        private void OnSessionEnding(object sender, EventArgs e)
        {
            this.LogDebug("Session Ending fired");
            // Treats the ending session as locked, so the undim it triggers does not show the
            // onboarding notification.
            this._sessionLocked.Set(true);
            this.UnDimScreen();
        }

        private void OnSessionSwitch(object sender, bool isLocked)
        {
            this.LogDebug($"OnSessionSwitch: Session locked: {isLocked}");
            this._sessionLocked.Set(isLocked);
            this.UnDimScreen();
        }

        /// <summary>
        /// Cancels the countdown before undimming so a dim already scheduled cannot fire after the
        /// user is back.
        /// </summary>
        private void OnUserPresent()
        {
            this._delayedDimInvoker.Reset();
            this.UnDimScreen();
        }

        private void OnUserNotPresent()
        {
            this.RestartThrottledInvoker();
        }

        /// <summary>
        /// Each absent report restarts the whole countdown, so repeated absent reports push the dim
        /// back by a full DimTimeout each time.
        /// </summary>
        private void RestartThrottledInvoker()
        {
            this._delayedDimInvoker.Reset();
            this.LogInfo($"Screen will dim in {this.DimTimeout} seconds.");
            this._delayedDimInvoker.Trigger(this.DimScreen, TimeSpan.FromSeconds(this.DimTimeout), TriggerMethod.Immediate);
        }

        /// <summary>
        /// Runs when the countdown fires. A refused dim schedules another full countdown, so the
        /// conditions are checked again every DimTimeout seconds until a dim succeeds or a present
        /// or unknown report resets the invoker.
        /// </summary>
        private void DimScreen()
        {
            if (!TryDimScreen())
            {
                RestartThrottledInvoker();
            }
        }

        /// <summary>
        /// Conditions are checked again at fire time because the monitor, display-required and
        /// presence state may have changed during the countdown. Both locks stay held until the
        /// target brightness is set.
        /// </summary>
        private bool TryDimScreen()
        {
            lock (_powerStatusLock)
            {
                // Does not dim a monitor that is off or already dimmed.
                if (_monitorDisplayState == MonitorDisplayState.Off || _monitorDisplayState == MonitorDisplayState.Dimmed)
                {
                    this.LogInfo($"Dimming is aborted since monitor display state is {_monitorDisplayState}");
                    return false;
                }

                // When the display-required flag is set and the override setting is off, dimming
                // is refused.
                if (!_ignoreDisplayRequiredFlag && this._displayRequiredFlag.IsSet)
                {
                    this.LogInfo("Dimming is aborted because of " + nameof(ThreadExecutionState.ES_DISPLAY_REQUIRED));
                    return false;
                }

                lock (_presentChangedLock)
                {
                    if (this._latestHidActivityStatus)
                    {
                        this.LogInfo("Dimming aborted since HID input is active");
                        return false;
                    }

                    switch (this._latestGenericPresenceStatus)
                    {
                        // Unknown aborts here, although in UpdateAggregatedPresenceState it only
                        // cancels the countdown.
                        case GenericPresenceStatus.Unknown:
                        case GenericPresenceStatus.NearState:
                        case GenericPresenceStatus.UserPresent:
                            this.LogInfo($"Dimming is aborted since generic presence is {_latestGenericPresenceStatus}");
                            return false;
                        case GenericPresenceStatus.UserInDetectionRange:
                            // Mirrors the display-count rule in UpdateAggregatedPresenceState, so
                            // a multi-display setup never dims while the user is in range.
                            if (this._screenManager.DisplayDevices.Count() > 1)
                            {
                                this.LogInfo($"Dimming is aborted since generic presence is {_latestGenericPresenceStatus}");
                                return false;
                            }

                            break;
                        case GenericPresenceStatus.UserNotPresent:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(GenericPresenceStatus));
                    }
                }

                // The dim level is a normalized 0-1 value read from settings at dim time.
                this._screenDimmer.SetNormalizedTargetBrightness(this._userSettings.Presence.DimScreen.DimNormalizedBrightness);
                return true;
            }
        }

        private void UnDimScreen()
        {
            // 1 is full brightness, the same value the completion handlers treat as an undim.
            this._screenDimmer.SetNormalizedTargetBrightness(1d);
        }

        /// <summary>
        /// Returns the time since the last dim or undim event and starts a new period from now.
        /// Each call therefore measures only since the previous call.
        /// </summary>
        private TimeSpan NewDimOrUndimSession()
        {
            MonotonicTimestamp timestamp = this._timeProvider.Timestamp;
            TimeSpan timeSinceLastDimmingEvent = timestamp - this._lastDimmingEvent;
            this._lastDimmingEvent = timestamp;
            return timeSinceLastDimmingEvent;
        }

        /// <summary>
        /// Any per-screen target below 1 counts as dimmed. For example, 0.3 records a dim and 1.0
        /// records an undim, each with the screen index.
        /// </summary>
        private void OnScreenBrightnessChangeFinished(object sender, ScreenBrightnessChangeEventArgs e)
        {
            if (e.NormalizedTargetBrightness < 1)
            {
                this._statisticsRecorder.Record("powerpresence.dimscreen.screen.dimmed", e.ScreenIndex);
            }
            else
            {
                this._statisticsRecorder.Record("powerpresence.dimscreen.screen.undimmed", e.ScreenIndex);
            }
        }

        private void OnBrightnessChangeFinished(object sender, BrightnessChangeEventArgs e)
        {
            // A cancelled change records nothing and leaves the current dim or undim period
            // running.
            if (e.Cancelled)
            {
                this.LogDebug("Cancelled brightness change");
                return;
            }

            if (e.NormalizedTargetBrightness < 1)
            {
                this.LogDebug("Dim completed");
                // Records the period length, the screen count, the timeout rounded up (9.5 s
                // becomes 10) and the high privacy mode.
                this._statisticsRecorder.Record(
                    "powerpresence.dimscreen.activated",
                    this.NewDimOrUndimSession().TotalSeconds,
                    e.ScreenCount,
                    (int)Math.Ceiling(this.DimTimeout),
                    _userSettings.Security.BlurScreen.HighPrivacyMode.Mode);
            }
            else
            {
                // Read atomically because session callbacks may change it concurrently.
                var sessionIsLocked = this._sessionLocked.Get();
                this.LogDebug("Undim completed (sessionIsLocked: " + sessionIsLocked + ")");

                // Do not show notification when session is locked
                if (!sessionIsLocked && !_userSettings.PersistentSettings.UnDimScreenToastShown)
                {
                    this._notificationLauncher.ShowNotification(NotificationType.DimScreenOnboarding);
                }

                // Copies the HID status under the lock so the statistics call runs without holding
                // it.
                bool latestHidActivityStatus;
                lock (_presentChangedLock)
                {
                    latestHidActivityStatus = this._latestHidActivityStatus;
                }

                this._statisticsRecorder.Record(
                    "powerpresence.dimscreen.unactivated",
                    this.NewDimOrUndimSession().TotalSeconds,
                    e.ScreenCount,
                    latestHidActivityStatus);
            }
        }

        /// <summary>
        /// A display change undims and cancels the countdown first. It then re-evaluates the stored
        /// presence under the lock, which starts a new countdown if the user is still absent, for
        /// example when the new display count makes an in-range user count as absent.
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            this.OnUserPresent();

            lock (_presentChangedLock)
            {
                this.UpdateAggregatedPresenceState();
            }
        }
    }
}
