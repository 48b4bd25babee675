/*
 * Turns the monitor back on when the user is detected in front of it. On each run, the feature
 * first seeds its power state from the watcher's current display state. It then builds and starts
 * a presence aggregator from the user's timing settings and subscribes to display state changes.
 * Presence reports and display state changes arrive through separate handlers, each under its own
 * lock. A Present report without an error wakes the monitor only while the display is known to be
 * off. Each wake is recorded as a statistic and may show a notification.
 */
using System;
using Tobii.JalmeTro.Interaction.Core;
using Tobii.JalmeTro.Interaction.Core.ExperienceAppCommunication.Notifications;
using Tobii.JalmeTro.Interaction.Core.Presence;
using Tobii.JalmeTro.Interaction.Core.PowerManagementNativeMethods;
using Tobii.JalmeTro.Interaction.Foundation.Streams;
using Tobii.JalmeTro.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
	public class TurnOnDisplayFeature : RunnableBase
	{
		private readonly IPowerSettingsWatcher _powerSettingsWatcher;
		private readonly IStatisticsRecorder _statisticsRecorder;
		private readonly IMonitorPowerController _monitorPowerController;
		private readonly INotificationLauncher _notificationLauncher;
		private readonly IUserSettings _userSettings;
		private PowerState _currentPowerState;
		private readonly IDefaultPresenceStreamSelector _presenceStreamSelector;
		private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
		private IPresenceAggregator _presenceAggregator;
		private readonly object _presentChangedLock = new object();
		private readonly object _powerStatusLock = new object();

		protected override string FeatureName => "Turn on display";

		public TurnOnDisplayFeature(IPowerSettingsWatcher powerSettingsWatcher,
			IStatisticsRecorder statisticsRecorder,
			IMonitorPowerController monitorPowerController,
			INotificationLauncher notificationLauncher,
			IUserSettings userSettings,
			IDefaultPresenceStreamSelector presenceStreamSelector,
			IPresenceAggregatorFactory presenceAggregatorFactory) : base(null)
		{
			_powerSettingsWatcher = powerSettingsWatcher;
			_presenceStreamSelector = presenceStreamSelector;
			_presenceAggregatorFactory = presenceAggregatorFactory;

			_statisticsRecorder = statisticsRecorder;
			_monitorPowerController = monitorPowerController;
			_notificationLauncher = notificationLauncher;
			_userSettings = userSettings;
		}

		protected override void OnRun()
		{
			// This value does not last: the next call overwrites it with DisplayTurnedOn or
			// DisplayTurnedOff from the watcher's current display state.
			_currentPowerState = PowerState.Lit;
			OnMonitorDisplayStateStatusChanged(_powerSettingsWatcher.MonitorDisplayState);
			// Both millisecond settings are read once here. A change to them takes effect only
			// when the feature is run again.
			var presenceAggragatorSettings = new HidStatusProviderData
			{
				InputPresentToAbsentTime = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs),
				CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs)
			};
			// A new aggregator is created on every run, with OnAggregatedPresence as its callback.
			_presenceAggregator = _presenceAggregatorFactory.Create(_presenceStreamSelector.DefaultStreams, presenceAggragatorSettings, OnAggregatedPresence);
			_presenceAggregator.Start();
			// The subscription is made after seeding the state, so the handler afterwards only
			// tracks changes.
			_powerSettingsWatcher.MonitorDisplayStateChanged += OnMonitorDisplayStateStatusChanged;
		}

		protected override void OnHalt()
		{
			_presenceAggregator.Stop();
			_powerSettingsWatcher.MonitorDisplayStateChanged -= OnMonitorDisplayStateStatusChanged;
		}

		/// <summary>
		/// Only a Present report without an error leads to TurnOnMonitor. Present with an error,
		/// Unknown and Absent are ignored, and any other status value throws.
		/// </summary>
		private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
		{
			lock (_presentChangedLock)
			{
				switch (aggregatedPresenceInfo.Status)
				{
					// The guarded case comes before the plain Present label, so a Present report
					// whose Error is set falls through to the no-op group below.
					case GenericPresenceInfo.PresenceStatus.Present when !aggregatedPresenceInfo.Error:
						TurnOnMonitor();
						break;
					case GenericPresenceInfo.PresenceStatus.Present:
					case GenericPresenceInfo.PresenceStatus.Unknown:
					case GenericPresenceInfo.PresenceStatus.Absent:
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(aggregatedPresenceInfo.Status), aggregatedPresenceInfo.Status, null);
				}
			}
		}

		private void OnMonitorDisplayStateStatusChanged(MonitorDisplayState monitorDisplayState)
		{
			lock (_powerStatusLock)
			{
				// This string is used only for the log message.
				var newStatusString = (monitorDisplayState == MonitorDisplayState.Lit) ? "On" : "Off";
				this.LogDebug($"Monitor Power Status changed to {newStatusString}");
				// Every display state other than Lit is treated as DisplayTurnedOff.
				_currentPowerState = (monitorDisplayState == MonitorDisplayState.Lit) ? PowerState.DisplayTurnedOn : PowerState.DisplayTurnedOff;
			}
		}

		private void TurnOnMonitor()
		{
			// Acting only while the display is off means repeated Present reports for an already
			// lit display do nothing.
			if (_currentPowerState != PowerState.DisplayTurnedOff)
			{
				return;
			}
			this.LogInfo($"Turn on monitor called in power state {_currentPowerState}");
			_monitorPowerController.TurnOnMonitor();
			// The flag is only read here, so the toast is shown on every wake for as long as it
			// stays false.
			if (!_userSettings.PersistentSettings.TurnOnScreenToastShown)
			{
				_notificationLauncher.ShowNotification(NotificationType.TurnOnMonitor);
			}
			_statisticsRecorder.Record("powerpresence.turnonmonitor.activated");
		}
	}
}
