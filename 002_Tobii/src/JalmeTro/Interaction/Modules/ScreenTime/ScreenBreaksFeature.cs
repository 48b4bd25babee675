/*
 * Tracks whether the user is at the screen and periodically sends screen-break figures over IPC.
 * Presence reaches SetPresence from a presence aggregator created in OnRun and from session end,
 * lock or unlock, and suspend events. SetPresence writes the status into the model, but holds back
 * Present samples from the aggregator for SetPresenceDelay. A timer calls SendReport at the
 * configured interval, and a report is only sent while the command handler has reporting on and
 * after a first presence sample has been applied. One lock guards the shared state, and OnHalt
 * undoes what OnRun subscribes and registers.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.JalmeTro.Interaction.Core.Presence;
using Tobii.JalmeTro.Interaction.Core.Screentime;
using Tobii.JalmeTro.Interaction.Foundation;
using Tobii.JalmeTro.Interaction.Foundation.EngineStates;
using Tobii.JalmeTro.Interaction.Foundation.PowerManagementNativeMethods;
using Tobii.JalmeTro.Interaction.Foundation.Streams;
using Tobii.JalmeTro.Interaction.Settings.AvailabilityControl;
using Tobii.JalmeTro.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.JalmeTro.Interaction.Settings.Configuration;
using Tobii.JalmeTro.Interaction.Settings.Configuration.Screentime;
using Tobii.JalmeTro.Interaction.Settings.Framework;
using Tobii.JalmeTro.Interaction.Settings.IpcContract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Api.StreamSelectors;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime
{
	/// <summary>
	/// When the tracking device status is not Valid, this constraint marks the feature Unavailable.
	/// </summary>
	[TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Valid, FalseValue = ConstraintLevel.Unavailable)]
	public sealed class ScreenBreaksFeature : RunnableBase
	{
		/// <summary>
		/// Only wires dependencies and reads initial state; nothing is subscribed or started until
		/// OnRun.
		/// </summary>
		public ScreenBreaksFeature(IUserSettings userSettings, 
			IScreentimeIpcServer ipcServer,
			IScreentimeCommandHandler screentimeCommandHandler,
			ITimeProvider timeProvider,
			ITimerFactory timerFactory,
			ISessionWatcher sessionWatcher,
			IPowerModeWatcher powerModeWatcher,
			IEyeTrackingDeviceStatusObserver eyeTrackingDeviceStatusObserver,
			IDefaultPresenceStreamSelector presenceStreamSelector,
			IPresenceAggregatorFactory presenceAggregatorFactory)
			: base(snoozeHandler: null)
		{
			// The timer is created idle and is only armed through Change; SendReport takes _lock
			// itself, so the callback needs no locking here.
			_periodicReportsTimer = timerFactory.Create(_ =>
			{
				SendReport();
			});

			_ipc = ipcServer;
			_userSettings = userSettings;
			_eyeTrackingDeviceStatusObserver = eyeTrackingDeviceStatusObserver;
			_presenceStreamSelector = presenceStreamSelector;
			_presenceAggregatorFactory = presenceAggregatorFactory;
			_screentimeCommandHandler = screentimeCommandHandler;
			_sessionWatcher = sessionWatcher;
			_powerModeWatcher = powerModeWatcher;
			_presenceHysteresisInvoker = new ThrottledInvoker(timerFactory);

			_eyeTrackingDeviceStatusObserver.Changed += TrackingDeviceStatusChanged;
			// Without a valid current value, the status starts as TrackingDeviceNotFound until
			// TrackingDeviceStatusChanged receives a valid one.
			_deviceStatus = _eyeTrackingDeviceStatusObserver.CurrentValue?.IsValid == true ?
				_eyeTrackingDeviceStatusObserver.CurrentValue.Value : EyeTrackingDeviceStatus.TrackingDeviceNotFound;


			// The break threshold becomes the model's statistics interval; for example, 300000 ms
			// gives a five-minute interval.
			TimeSpan statisticsInterval = TimeSpan.FromMilliseconds(userSettings.Screentime.ScreenBreaks.BreakThresholdMilliseconds);
			_model = new ScreenBreakModel(timeProvider, statisticsInterval);

			_settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
			// Applied once here so _reportInterval and _isTesting hold values before the timer can
			// first be started; later changes arrive through the handler.
			UpdateSettings(userSettings);
		}

		/// <summary>
		/// Serialises the aggregator callback, session and power events, the timer callback, the
		/// hysteresis callback and run or halt over the model and the reporting fields.
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// Aggregator samples are not immediate, so a Present from here goes through the hysteresis
		/// delay.
		/// </summary>
		private void OnAggregatedPresence(AggregatedPresenceInfo aggregatedPresenceInfo)
		{
			SetPresence(aggregatedPresenceInfo, false);
		}

		private void OnSessionEnding(object sender, EventArgs e)
		{
			var aggregatedPresenceInfo = new AggregatedPresenceInfo
			{
				Status = GenericPresenceInfo.PresenceStatus.Absent,
				Senders = new System.Collections.Generic.HashSet<PresenceProviderType>(),
				Error = false,
			};

			// A session end counts as Absent at once, bypassing the hysteresis.
			SetPresence(aggregatedPresenceInfo, true);
		}

		private void OnSessionIsLockedChanged(object sender, bool locked)
		{
			var aggregatedPresenceInfo = new AggregatedPresenceInfo
			{
				Status = locked
					? GenericPresenceInfo.PresenceStatus.Absent
					: GenericPresenceInfo.PresenceStatus.Present,
				Senders = new System.Collections.Generic.HashSet<PresenceProviderType>(),
				Error = false,
			};

			// Lock gives Absent and unlock gives Present, both applied without delay.
			SetPresence(aggregatedPresenceInfo, true);

			// make sure we don't ignored this transition in periodic reports
			if (!locked)
			{
				SendReport();
			}
		}

		private void OnPowerModeChanged(object sender, PowerModes mode)
		{
			this.LogInfo($"Power mode changed to {mode}");
			// Only Suspend changes presence; every other mode is just logged.
			if (mode == PowerModes.Suspend)
			{
				var aggregatedPresenceInfo = new AggregatedPresenceInfo
				{
					Status = GenericPresenceInfo.PresenceStatus.Absent,
					Senders = new System.Collections.Generic.HashSet<PresenceProviderType>(),
					Error = false,
				};

				SetPresence(aggregatedPresenceInfo, true);
			}
		}

		private void StartPeriodicReportsTimer()
		{
			// A zero due time fires one report at once, then one every _reportInterval.
			_periodicReportsTimer.Change(dueTime: TimeSpan.Zero, period: _reportInterval);
		}

		private void StopPeriodicReportsTimer()
		{
			// Infinite due time and period disarm the timer.
			_periodicReportsTimer.Change(dueTime: Timeout.InfiniteTimeSpan, period: Timeout.InfiniteTimeSpan);
		}

		protected override Task OnRun()
		{
			lock (_lock)
			{
				// Clearing this makes the first sample after the run count as boot or wake in
				// SetPresence, which is what starts the timer.
				_aggregatedPresenceInfo = default;

				_presenceAggregator = _presenceAggregatorFactory.Create(
					_presenceStreamSelector.DefaultStreams,
					new HidStatusStreamSettings
					{
						InputPresentToAbsentTime = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs),
						CheckInputInterval = TimeSpan.FromMilliseconds(_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs)
					},
					OnAggregatedPresence);

				_presenceAggregator.Start();
				_sessionWatcher.SessionEnding += OnSessionEnding;
				_sessionWatcher.SessionIsLockedChanged += OnSessionIsLockedChanged;
				_powerModeWatcher.PowerModeChanged += OnPowerModeChanged;

				// Register with screentime command handler (allows feature to turn on / off depending on account)
				_screentimeCommandHandler.RegisterFeature(InteractionScreentimeFeature.ScreenBreaks, OnReportStatusChanged);
				// Read after registration, because the callback may already have run during
				// RegisterFeature; if it did not, the timer is started later by the first presence
				// sample.
				_isReporting = _screentimeCommandHandler.IsReporting(InteractionScreentimeFeature.ScreenBreaks);
			}

			return Task.CompletedTask;
		}

		protected override Task OnHalt()
		{
			lock (_lock)
			{
				// Stop accumulation of time when feature is halted
				_presenceAggregator.Stop();
				// Reset to not present, dropping any delayed Present still pending
				_presenceHysteresisInvoker.Reset();
				// Set after the invoker reset, so no delayed Present can overwrite this Absent.
				_model.Presence = GenericPresenceInfo.PresenceStatus.Absent;

				// Stop reporting only if already reporting since sending a new report stops the already existing session
				if (_isReporting)
				{
					StopPeriodicReportsTimer();
				}

				// Sent even when not reporting, with int.MaxValue in all three fields.
				_ipc.SendScreentimeScreenBreaksUpdate(
					new InteractionScreentimeScreenBreaks(int.MaxValue, int.MaxValue, int.MaxValue));

				_sessionWatcher.SessionEnding -= OnSessionEnding;
				_sessionWatcher.SessionIsLockedChanged -= OnSessionIsLockedChanged;
				_powerModeWatcher.PowerModeChanged -= OnPowerModeChanged;

				// Unregister with screentime command handler (allows feature to turn on / off depending on account)
				_screentimeCommandHandler.UnregisterFeature(InteractionScreentimeFeature.ScreenBreaks);
			}
			return Task.CompletedTask;
		}

		// Called from the screentime command handler whenever the feature is registered and when the status changes.
		private void OnReportStatusChanged(bool report)
		{
			lock (_lock)
			{
				// An unchanged status returns early, because restarting the timer would fire an
				// extra immediate report.
				if (report == _isReporting)
				{
					return;
				}

				_isReporting = report;
				if (_isReporting)
				{
					// The timer may run before any presence sample; SendReport returns without
					// sending until one arrives.
					StartPeriodicReportsTimer();
				}
				else
				{
					StopPeriodicReportsTimer();
				}
			}
		}

		private void SendReport()
		{
			// Figures are built under the lock and sent after it is released, so _lock is not held
			// during the IPC call.
			InteractionScreentimeScreenBreaks screenBreaks;
			lock (_lock)
			{
				if (!_isReporting || !_aggregatedPresenceInfo.HasValue)
				{
					return;
				}

				// The accumulated present time in the period is what goes into the third field of
				// the update.
				var timeSinceLastScreenBreak = _model.AccumulatedTimeBeingPresentDuringPeriod;
				var averageSessionTimeDuringPeriod = _model.AverageSessionTimeDuringPeriod;
				var currentSessionTime = _model.CurrentSessionTime;

				// send seconds in test mode, minutes otherwise
				screenBreaks = _isTesting
					? new InteractionScreentimeScreenBreaks((int)Math.Floor(currentSessionTime.TotalSeconds),
						(int)Math.Floor(averageSessionTimeDuringPeriod.TotalSeconds),
						(int)Math.Floor(timeSinceLastScreenBreak.TotalSeconds))
					: new InteractionScreentimeScreenBreaks((int)Math.Floor(currentSessionTime.TotalMinutes),
						(int)Math.Floor(averageSessionTimeDuringPeriod.TotalMinutes),
						(int)Math.Floor(timeSinceLastScreenBreak.TotalMinutes));
			}

			_ipc.SendScreentimeScreenBreaksUpdate(screenBreaks);
		}

		private void SetPresence(AggregatedPresenceInfo aggregatedPresenceInfo, bool isEffectiveImmediately)
		{
			lock (_lock)
			{
				// An error returns before the invoker and _aggregatedPresenceInfo are touched, so
				// it neither counts as a first sample nor cancels a Present already waiting.
				if (aggregatedPresenceInfo.Error)
				{
					_model.Presence = GenericPresenceInfo.PresenceStatus.Undetermined;
					return;
				}

				// This check also covers immediate updates, so while the model is Present and the
				// device is Offline10s, lock and suspend leave presence unchanged too.
				if (_model.Presence == GenericPresenceInfo.PresenceStatus.Present &&
				    _deviceStatus == EyeTrackingDeviceStatus.Offline10s)
				{
					// some streamers may signal user is absent when they step away, under offline
					// 10s hack we want to continue to accumulate presence time regardless, if user
					// is officially present
					return;
				}

				// trigger hysteresis for present only, both to handle eye tracking quirks and
				// that time is counted only when present
				if (!isEffectiveImmediately &&
				    !aggregatedPresenceInfo.Error &&
				    aggregatedPresenceInfo.Status == GenericPresenceInfo.PresenceStatus.Present)
				{
					// The callback comes back through SetPresence as immediate, so the error and
					// Offline10s checks are applied again when the delay ends.
					_presenceHysteresisInvoker.Trigger(
						() =>
						{
							// set presence presumably being present, and we're done
							SetPresence(aggregatedPresenceInfo, true);
						},
						SetPresenceDelay,
						TriggerMethod.DontBreakThrottling);
					return;
				}

				// if we started another hysteresis attempt when new sample arrives but gets overridden
				// we will be at our new presence state, in which case we expect it be effective immediately,
				// and we cancel the hysteresis attempt
				_model.Presence = aggregatedPresenceInfo.Status;
				// For example, a Present at 0 s followed by an Absent at 0.5 s applies the Absent
				// and drops the waiting Present.
				_presenceHysteresisInvoker.Reset();

				// A first sample since OnRun while reporting is on; storing the info before
				// starting the timer lets the immediate report pass SendReport's check.
				var isBootOrWake = !_aggregatedPresenceInfo.HasValue && _isReporting;
				_aggregatedPresenceInfo = aggregatedPresenceInfo;

				// report on boot/wake already now
				if (isBootOrWake)
				{
					StartPeriodicReportsTimer();
				}
			}
		}

		/// <summary>
		/// One second of hysteresis before an aggregator Present takes effect.
		/// </summary>
		internal static readonly TimeSpan SetPresenceDelay = TimeSpan.FromSeconds(1);

		protected override string FeatureName => "Screen breaks";

		private readonly IScreentimeIpcServer _ipc;
		private readonly IScreentimeCommandHandler _screentimeCommandHandler;
		private readonly ISessionWatcher _sessionWatcher;
		private readonly IPowerModeWatcher _powerModeWatcher;
		private readonly ITimer _periodicReportsTimer;
		private readonly IUserSettings _userSettings;
		/// <summary>
		/// Set from the command handler and decides whether the timer is started or stopped.
		/// </summary>
		private bool _isReporting;
		/// <summary>
		/// Only read when the timer is started, so a new interval takes effect on the next start.
		/// </summary>
		private TimeSpan _reportInterval;
		/// <summary>
		/// Switches reported units from minutes to seconds.
		/// </summary>
		private bool _isTesting;

		private readonly ScreenBreakModel _model;

		private readonly IEyeTrackingDeviceStatusObserver _eyeTrackingDeviceStatusObserver;
		private readonly IDefaultPresenceStreamSelector _presenceStreamSelector;
		private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
		private readonly ThrottledInvoker _presenceHysteresisInvoker;

		private IPresenceAggregator _presenceAggregator;
		/// <summary>
		/// Null means no sample applied since OnRun; it marks boot or wake and gates SendReport.
		/// </summary>
		private AggregatedPresenceInfo? _aggregatedPresenceInfo;

		private EyeTrackingDeviceStatus _deviceStatus;
		private readonly SettingsUpdateHandler _settingsUpdateHandler;

		private void TrackingDeviceStatusChanged(object sender,
			EngineStateValue<EyeTrackingDeviceStatus> engineStateValue)
		{
			// Null or invalid values are ignored, keeping the last known status.
			if (engineStateValue == null || !engineStateValue.IsValid)
			{
				return;
			}

			_deviceStatus = engineStateValue.Value;
		}

		private Task UpdateSettings(IUserSettings settings)
		{
			// Only the screen-breaks section is applied; the result is always an already completed
			// task.
			UpdateSettings(settings.Screentime.ScreenBreaks);

			return Task.CompletedTask;
		}

		private void UpdateSettings(ScreenBreaksSettings settings)
		{
			// For example, 60000 ms gives one minute; the running timer keeps its old period until
			// it is started again.
			_reportInterval = TimeSpan.FromMilliseconds(settings.UpdateIntervalMilliseconds);
			_isTesting = settings.TestEnabled;
		}
	}
}
