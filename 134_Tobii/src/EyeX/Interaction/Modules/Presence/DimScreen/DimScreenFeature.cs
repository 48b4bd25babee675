/*
 * Dims the screens once the user has been judged absent for a configured time, and restores full
 * brightness when presence returns. A presence aggregator sends AggregatedPresenceInfo to
 * OnAggregatedPresence. That handler either cancels and undims, or arms a ThrottledInvoker that
 * calls DimScreen after DimTimeout seconds. Before setting the dim brightness, TryDimScreen checks
 * the monitor power state, the display-required flag and the latest presence again, and a failed
 * attempt re-arms the timer. Session lock, session end and monitor on/off events reset the dimmer.
 * Finished brightness changes are sent to statistics, and an undim can also show a presence
 * notification.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
	using System;
	using System.Linq;
	using System.Windows.Threading;
	using Tobii.EyeX.Interaction.Core;
	using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications;
	using Tobii.EyeX.Interaction.Core.Presence;
	using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
	using Tobii.EyeX.Interaction.Core.Snooze;
	using Tobii.EyeX.Interaction.Foundation.Device;
	using Tobii.EyeX.Interaction.Foundation.Streams;
	using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
	using Tobii.EyeX.Interaction.Settings.Configuration;
	using Tobii.Tech.NETCommon.Displays;
	using Tobii.Tech.NETCommon.Logging;
	using Tobii.Tech.NETCommon.Logging.Statistics;
	using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
	using Tobii.Tech.NETCommon.Timing;

	public class DimScreenFeature : RunnableBase
	{
		/// <summary>
		/// Subtracted from the configured timeout, so the dim timer fires half a second early; a 30
		/// s setting arms a 29.5 s timer.
		/// </summary>
		private const double _presenceSignalLatencyMargin = 0.5;
		private readonly IUserSettings _userSettings;
		private readonly IPowerSettingsWatcher _powerSettingsWatcher;
		private readonly IStatisticsRecorder _statisticsRecorder;
		private readonly IDisplayRequiredFlag _displayRequiredFlag;
		private readonly ISessionWatcher _sessionWatcher;
		private readonly INotificationLauncher _notificationLauncher;
		private readonly IScreenDimmer _screenDimmer;
		private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
		private readonly IScreenManager _screenManager;
		private readonly ITimeProvider _timeProvider;
		private readonly ThrottledInvoker _delayedDimInvoker;
		private readonly IDimPresenceStreamSelector _presenceStreamSelector;
		private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
		/// <summary>
		/// SetupPresenceAggregator replaces this on each settings update or display change, after
		/// stopping the previous instance.
		/// </summary>
		private IPresenceAggregator _presenceAggregator;
		/// <summary>
		/// Written under _powerStatusLock; TryDimScreen refuses to dim while this is Off or
		/// StandBy.
		/// </summary>
		private MonitorDisplayState _monitorDisplayState;
		/// <summary>
		/// Guarded by _presentChangedLock. OnRun sets it to null, and TryDimScreen will not dim
		/// until the aggregator has reported at least once.
		/// </summary>
		private AggregatedPresenceInfo? _latestAggregatedPresenceInfo;
		/// <summary>
		/// Read under _presentChangedLock and recorded as the user-present value of the undim
		/// statistic.
		/// </summary>
		private bool _latestHidActivityStatus;
		/// <summary>
		/// Start of the current dim or undim period; NewDimOrUndimSession measures from here and
		/// then moves it forward.
		/// </summary>
		private MonotonicTimestamp _lastDimmingEvent;
		/// <summary>
		/// Copied from settings in OnUserSettingsUpdated; when true, TryDimScreen dims even if the
		/// display-required flag is set.
		/// </summary>
		private bool _ignoreDisplayRequiredFlag;
		/// <summary>
		/// TryDimScreen takes this lock and then _presentChangedLock inside it, so any code that
		/// needs both must take them in that order.
		/// </summary>
		private readonly object _powerStatusLock = new object();
		private readonly object _presentChangedLock = new object();

		/// <summary>
		/// Only stores dependencies; events are not subscribed until OnRun.
		/// </summary>
		public DimScreenFeature(
			IUserSettings userSettings,
			IPowerSettingsWatcher powerSettingsWatcher,
			IStatisticsRecorder statisticsRecorder,
			IDisplayRequiredFlag displayRequiredFlag,
			ISessionWatcher sessionWatcher,
			INotificationLauncher notificationLauncher,
			IScreenDimmer screenDimmer,
			ITimerFactory timerFactory,
			ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
			IScreenManager screenManager,
			IDimPresenceStreamSelector presenceStreamSelector,
			IPresenceAggregatorFactory presenceAggregatorFactory) : base((ISnoozeHandler)null)
		{
			_userSettings = userSettings;
			_powerSettingsWatcher = powerSettingsWatcher;
			_statisticsRecorder = statisticsRecorder;
			_displayRequiredFlag = displayRequiredFlag;
			_sessionWatcher = sessionWatcher;
			_notificationLauncher = notificationLauncher;
			_screenDimmer = screenDimmer;
			_trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
			_screenManager = screenManager;
			// Taken from the same timer factory as the invoker, so session durations and dim
			// delays use one clock source.
			_timeProvider = timerFactory.TimeProvider;
			_presenceStreamSelector = presenceStreamSelector;
			_presenceAggregatorFactory = presenceAggregatorFactory;

			// Holds at most the one pending dim; every Reset cancels it.
			_delayedDimInvoker = new ThrottledInvoker(timerFactory);
		}

		protected override string FeatureName { get; } = "Dim screen";

		/// <summary>
		/// Uses the presence-specific timeout when the device supports FaceId, otherwise the
		/// general one; for example, a 10 s setting gives 9.5.
		/// </summary>
		private double DimTimeout => (_trackingDeviceCapabilityProvider.AvailableDeviceCapability
			                             .HasFlag(ConstraintAttributes.DeviceCapability.FaceIdSupported)
			                             ? _userSettings.Presence.DimScreen.DimScreenPresenceTimeoutS
			                             : _userSettings.Presence.DimScreen.DimScreenTimeoutS) -
		                             _presenceSignalLatencyMargin;

		protected override void OnRun()
		{
			_sessionWatcher.SessionIsLockedChanged += OnSessionSwitch;
			_sessionWatcher.SessionEnding += OnSessionEnding;

			_screenDimmer.FadeInDuration = _userSettings.Presence.DimScreen.UniformDimDurationFadeIn;
			_screenDimmer.FadeOutDuration = _userSettings.Presence.DimScreen.UniformDimDurationFadeOut;

			_screenDimmer.BrightnessChangeFinished += OnBrightnessChangeFinished;
			_screenDimmer.BrightnessScreenChangeFinished += OnScreenBrightnessChangeFinished;

			// Synchronizes the dimmer before the current monitor state is applied below, which may
			// reset it.
			_screenDimmer.Synchronize();

			// Applies the current monitor state once before subscribing, so a monitor that is
			// already off or just turned on resets the dimmer.
			OnMonitorDisplayStateStatusChanged(_powerSettingsWatcher.MonitorDisplayState);

			_powerSettingsWatcher.MonitorDisplayStateChanged += OnMonitorDisplayStateStatusChanged;
			_monitorDisplayState = _powerSettingsWatcher.MonitorDisplayState;
			// Clears presence from any earlier run so that a stale Absent cannot cause a dim.
			_latestAggregatedPresenceInfo = null;

			_userSettings.SettingsUpdated += OnUserSettingsUpdated;
			// Called directly to apply fade durations and the ignore flag, and to build and start
			// the aggregator when IsRunning is already true.
			OnUserSettingsUpdated(this, null);

			// Starts the first session; OnHalt records the time from here or from the last
			// finished brightness change.
			_lastDimmingEvent = _timeProvider.Timestamp;

			_screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;
		}

		protected override void OnHalt()
		{
			// Order matters. We want to stop sending presence events due to the aggregator stops after the watchers stop sending events.
			_delayedDimInvoker.Reset();

			_screenManager.DisplaySettingsChanged -= OnDisplaySettingsChanged;
			_sessionWatcher.SessionIsLockedChanged -= OnSessionSwitch;
			_sessionWatcher.SessionEnding -= OnSessionEnding;
			_powerSettingsWatcher.MonitorDisplayStateChanged -= OnMonitorDisplayStateStatusChanged;
			// Stopped after the watchers above are detached, as the existing comment requires.
			_presenceAggregator.Stop();
			_userSettings.SettingsUpdated -= OnUserSettingsUpdated;

			_screenDimmer.Reset();
			_screenDimmer.BrightnessChangeFinished -= OnBrightnessChangeFinished;
			_screenDimmer.BrightnessScreenChangeFinished -= OnScreenBrightnessChangeFinished;

			// Records how long the last dim or undim state lasted before the feature halted.
			_statisticsRecorder.Record("powerpresence.dimscreen.disabled", NewDimOrUndimSession().TotalSeconds);
		}

		private void OnMonitorDisplayStateStatusChanged(MonitorDisplayState monitorDisplayState)
		{
			// The lock covers only the write; the reset below runs outside it.
			lock (_powerStatusLock)
			{
				this.LogDebug($"Monitor Power Status changed to: {monitorDisplayState}");

				_monitorDisplayState = monitorDisplayState;
			}

			// StandBy does not reset the dimmer; TryDimScreen refuses to dim in both StandBy and
			// Off.
			if (monitorDisplayState == MonitorDisplayState.TurnedOn
			    || monitorDisplayState == MonitorDisplayState.Off)
			{
				// Immediately reset when monitor is turned on after standby or turned off.
				_screenDimmer.Reset();
			}
		}

		private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
		{
			lock (_presentChangedLock)
			{
				_latestAggregatedPresenceInfo = aggregatedPresenceInfo;

				if (aggregatedPresenceInfo.Error)
				{
					// An error report cancels any pending dim whatever its status.
					_delayedDimInvoker.Reset();
				}

				switch (aggregatedPresenceInfo.Status)
				{
					case GenericPresenceInfo.PresenceStatus.Present:

						// Present counts when there is no error, or when HID input is among the
						// senders despite an error.
						if (!aggregatedPresenceInfo.Error || (aggregatedPresenceInfo.Error && aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.HidInput)))
						{
							OnUserPresent();
						}

						break;
					case GenericPresenceInfo.PresenceStatus.Absent:

						// Don't dim screens if the lost status is due to faceId issue
						if (!aggregatedPresenceInfo.Error)
						{
							// With the Presence provider reporting and more than one display,
							// Absent is treated as present, so the screens undim instead of
							// counting down.
							if (aggregatedPresenceInfo.Senders.Contains(PresenceProviderType.Presence)
							    && _screenManager.Current.DisplayDevices.Count() > 1)
							{
								OnUserPresent();
								break;
							}

							// An Absent report with an error leaves only the cancellation done
							// above; no new countdown is armed.
							OnUserNotPresent();
						}
						break;
					case GenericPresenceInfo.PresenceStatus.Unknown:

						this.LogDebug($"GenericPresenceStatus.Unknown received, dimming canceled = {_delayedDimInvoker.IsRunning}");
						// Unknown cancels a pending dim but does not undim a screen that is
						// already dimmed.
						_delayedDimInvoker.Reset();
						break;

					default:
						throw new ArgumentOutOfRangeException(nameof(aggregatedPresenceInfo.Status));
				}
			}
		}

		private void OnUserSettingsUpdated(object sender, Tobii.EyeX.Interaction.Settings.Framework.SettingsUpdatedEventArgs settingsUpdatedEventArgs)
		{
			_screenDimmer.FadeInDuration = _userSettings.Presence.DimScreen.UniformDimDurationFadeIn;
			_screenDimmer.FadeOutDuration = _userSettings.Presence.DimScreen.UniformDimDurationFadeOut;

			// The aggregator is rebuilt only while the feature runs; fade durations and the flag
			// are updated in any case.
			if (IsRunning)
			{
				SetupPresenceAggregator();
				_presenceAggregator.Start();
			}

			_ignoreDisplayRequiredFlag = _userSettings.Presence.DimScreen.IgnoreDisplayRequiredFlag;
		}

		private void OnSessionEnding(object sender, EventArgs e)
		{
			this.LogDebug("Session Ending fired");
			_screenDimmer.Reset();
		}

		private void OnSessionSwitch(object sender, bool isLocked)
		{
			this.LogDebug($"OnSessionSwitch: Session locked: {isLocked}");
			_screenDimmer.Reset();
		}

		private void OnUserPresent()
		{
			// Cancels the pending dim first, so a timer that is already due cannot dim again right
			// after the undim.
			_delayedDimInvoker.Reset();
			UnDimScreen();
		}

		private void OnUserNotPresent()
		{
			RestartThrottledInvoker();
		}

		private void RestartThrottledInvoker()
		{
			// Resetting before triggering means each Absent report restarts the full countdown;
			// with a 29.5 s timeout, reports at 0 s and 5 s dim at about 34.5 s.
			_delayedDimInvoker.Reset();
			this.LogInfo($"Screen will dim in {DimTimeout} seconds.");
			_delayedDimInvoker.Trigger(DimScreen, TimeSpan.FromSeconds(DimTimeout), TriggerMethod.ResetTimerAlways);
		}

		private void DimScreen()
		{
			// A refused dim is retried after another full DimTimeout until a Present, Unknown or
			// error report cancels the invoker.
			if (!TryDimScreen())
			{
				RestartThrottledInvoker();
			}
		}

		private bool TryDimScreen()
		{
			lock (_powerStatusLock)
			{
				// The checks run in order: monitor state, display-required flag, then presence.
				// The first one that fails stops the dim and is logged.
				if (_monitorDisplayState == MonitorDisplayState.Off ||
				    _monitorDisplayState == MonitorDisplayState.StandBy)
				{
					this.LogInfo($"Dimming is aborted since monitor display state is {_monitorDisplayState}");

					return false;
				}

				if (!_ignoreDisplayRequiredFlag && _displayRequiredFlag.IsSet)
				{
					this.LogInfo("Dimming is aborted because of ES_DISPLAY_REQUIRED");

					return false;
				}

				lock (_presentChangedLock)
				{
					// No report yet since OnRun means no evidence of absence.
					if (!_latestAggregatedPresenceInfo.HasValue)
					{
						return false;
					}

					switch (_latestAggregatedPresenceInfo.Value.Status)
					{
						case GenericPresenceInfo.PresenceStatus.Present:
						case GenericPresenceInfo.PresenceStatus.Unknown:

							this.LogInfo($"Dimming is aborted since generic presence is {_latestAggregatedPresenceInfo.Value.Status}");

							return false;
						case GenericPresenceInfo.PresenceStatus.Absent:

							// Repeats the multi-display rule from OnAggregatedPresence, because
							// the display count may have changed since the timer was armed.
							if (_latestAggregatedPresenceInfo.Value.Senders.Contains(PresenceProviderType.Presence)
							    && _screenManager.Current.DisplayDevices.Count() > 1)
							{
								this.LogInfo($"Dimming is aborted since generic presence is {_latestAggregatedPresenceInfo.Value.Status} and multiple screens");

								return false;
							}

							break;

						default:
							throw new ArgumentOutOfRangeException(nameof(_latestAggregatedPresenceInfo.Value.Status));
					}
				}

				// The dim level comes from user settings.
				_screenDimmer.SetNormalizedTargetBrightness(_userSettings.Presence.DimScreen.DimNormalizedBrightness);

				return true;
			}
		}

		private void UnDimScreen()
		{
			// A normalized brightness of 1 is full brightness.
			_screenDimmer.SetNormalizedTargetBrightness(1);
		}

		/// <summary>
		/// Returns the time since the previous call and starts a new period, so each finished dim
		/// or undim records how long the previous state lasted.
		/// </summary>
		private TimeSpan NewDimOrUndimSession()
		{
			MonotonicTimestamp currentTime = _timeProvider.Timestamp;
			TimeSpan delta = currentTime - _lastDimmingEvent;
			_lastDimmingEvent = currentTime;
			return delta;
		}

		private void OnScreenBrightnessChangeFinished(object sender, ScreenBrightnessChangeEventArgs e)
		{
			// Any target below 1.0 counts as dimmed for the per-screen statistic.
			if (e.NormalizedTargetBrightness < 1.0)
			{
				_statisticsRecorder.Record("powerpresence.dimscreen.screen.dimmed", e.ScreenIndex);
			}
			else
			{
				_statisticsRecorder.Record("powerpresence.dimscreen.screen.undimmed", e.ScreenIndex);
			}
		}

		private void OnBrightnessChangeFinished(object sender, BrightnessChangeEventArgs e)
		{
			// A cancelled change is only logged; no statistics are recorded and the session
			// timestamp does not move.
			if (e.Cancelled)
			{
				this.LogDebug("Cancelled brightness change");
			}
			else if (e.NormalizedTargetBrightness < 1.0)
			{
				this.LogDebug("Dim completed");
				// The timeout is rounded up for the statistic; for example, 29.5 is recorded as
				// 30.
				_statisticsRecorder.Record("powerpresence.dimscreen.activated", NewDimOrUndimSession().TotalSeconds, e.ScreenCount, (int) Math.Ceiling(DimTimeout), _userSettings.Security.BlurScreen.HighPrivacyMode.Mode);
			}
			else
			{
				// Undim
				this.LogDebug("Undim completed for " + e.Cause);

				// The notification is shown only for undims that ran their animation, not for
				// those caused by Reset.
				if (e.Cause != BrightnessChangeCause.Reset)
				{
					_notificationLauncher.ShowNotification(NotificationType.PresenceDetected);
				}

				bool userPresent;
				lock (_presentChangedLock)
				{
					userPresent = _latestHidActivityStatus;
				}

				_statisticsRecorder.Record("powerpresence.dimscreen.unactivated", NewDimOrUndimSession().TotalSeconds, e.ScreenCount, userPresent);
			}
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e)
		{
			if (IsRunning)
			{
				// A display change undims at once and rebuilds the aggregator, since the
				// multi-display rule depends on the screen count.
				OnUserPresent();
				SetupPresenceAggregator();
				_presenceAggregator.Start();
			}
		}

		private void SetupPresenceAggregator()
		{
			// The null-conditional operator covers the first call, when no aggregator exists yet.
			_presenceAggregator?.Stop();

			// HID timing settings are stored in milliseconds and converted to TimeSpan here.
			_presenceAggregator = _presenceAggregatorFactory.Create(_presenceStreamSelector.DimScreenStreams, new HidStatusProviderData
			{
				CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs),
				InputPresentToAbsentTime = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs)
			}, OnAggregatedPresence);
		}
	}
}
