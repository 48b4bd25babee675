/*
 * Reports how much the user's head moves, for screen time statistics. While reporting is switched
 * on by the command handler, each low-frequency head position sample is passed through
 * MovementModel and scaled to a percentage. The percentage feeds a short-period value and a
 * long-period average. A report is sent when the short-period value accepts a sample. Reports
 * carry three integers: 100 minus the daily average, the current value and the daily average.
 * Settings changes rebuild the model and change both aggregation periods.
 */
using System;
using Tobii.JalmeTro.Interaction.Core;
using Tobii.JalmeTro.Interaction.Core.Screentime;
using Tobii.JalmeTro.Interaction.Foundation.Streams;
using Tobii.JalmeTro.Interaction.Modules.ScreenTime.Aggregation;
using Tobii.JalmeTro.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.JalmeTro.Interaction.Settings.Configuration;
using Tobii.JalmeTro.Interaction.Settings.Framework;
using Tobii.JalmeTro.Interaction.Settings.IpcContract;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime
{
	[TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Valid, FalseValue = ConstraintLevel.Unavailable)]
	public class MovementFeature : RunnableBase
	{
		/// <summary>
		/// This is the sentinel sent in place of a NaN, infinite or negative value.
		/// </summary>
		public const int InvalidValue = int.MaxValue;

		private const InteractionScreentimeFeature FeatureIdentifier = InteractionScreentimeFeature.Movement;

		private readonly IScreentimeIpcServer _screenTimeIpcServer;
		private readonly IScreentimeCommandHandler _screentimeCommandHandler;
		private readonly ITimeProvider _timeProvider;
		private ILowFreqHeadPositionSubscription _headDirectionSubscription;
		private readonly SettingsUpdateHandler _settingsUpdateHandler;


		private readonly PeriodicallyAggregatedValue _movement;
		private readonly PeriodicallyAggregatedValue _dailyAverageMovement;

		private MovementModel _movementModel;
		private bool _isReporting;
		private TimeSpan _resamplingPeriod;
		private TimeSpan _aggregatedValuePeriod;

		protected override string FeatureName => "Movement";

		public MovementFeature(IUserSettings userSettings, IScreentimeIpcServer screenTimeIpcServer, IScreentimeCommandHandler screenTimeCommandHandler, IStreamManager streamManager, ITimeProvider timeProvider) : base(null)
		{
			_screenTimeIpcServer = screenTimeIpcServer;
			_screentimeCommandHandler = screenTimeCommandHandler;
			_timeProvider = timeProvider;
			// The subscription is created once, at construction. The handler is attached to it
			// only while reporting is on.
			_headDirectionSubscription = streamManager.Subscribe(StreamType.LowFreqHeadPosition, null, null) as ILowFreqHeadPositionSubscription;
			_movementModel = new MovementModel(_timeProvider, userSettings.Screentime.Movement);
			// This is constructed with NaN, which Encode reports as InvalidValue. Both one-second
			// and one-day periods are replaced by UpdateSettings a few lines below.
			_movement = new PeriodicallyAggregatedValue(new Last(double.NaN), TimeSpan.FromSeconds(1), timeProvider);
			_dailyAverageMovement = new PeriodicallyAggregatedValue(new Average(), TimeSpan.FromDays(1), timeProvider);

			_settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
			// Applies the initial settings. This also replaces the model built above with a fresh
			// one.
			UpdateSettings(userSettings);
		}

		protected override void OnRun()
		{
			_movement.Reset();

			_screentimeCommandHandler.RegisterFeature(FeatureIdentifier, OnReportStatusChanged);
			var isReporting = _screentimeCommandHandler.IsReporting(FeatureIdentifier);
			this.LogInfo($"{nameof(OnRun)}() {nameof(isReporting)}={_isReporting}");

			// Sends nothing, since reporting is off until OnReportStatusChanged below turns it on.
			SendReport();
			// After a halt, _isReporting is false, so a true value here turns reporting on, sends
			// a report and attaches the stream handler.
			OnReportStatusChanged(isReporting);
		}

		protected override void OnHalt()
		{
			// The handler is detached before the flag is cleared and the feature is unregistered.
			UnsubscribeFromStream();
			_isReporting = false;

			_screentimeCommandHandler.UnregisterFeature(FeatureIdentifier);
		}

		private void OnReportStatusChanged(bool report)
		{
			this.LogInfo($"Command received to report data: {report}");

			// Returning on an unchanged value keeps the handler from being attached twice.
			if (_isReporting == report)
			{
				return;
			}

			// The flag is set before SendReport, so switching on sends a report at once and
			// switching off sends none.
			_isReporting = report;

			SendReport();

			if (_isReporting)
			{
				SubscribeToStream();
			}
			else
			{
				UnsubscribeFromStream();
			}
		}

		/// <summary>
		/// Every call in this class uses the default, so pending values are always what is sent.
		/// </summary>
		private void SendReport(bool usePendingForCurrent = true)
		{
			if (!_isReporting)
			{
				return;
			}

			// Banker's rounding applies: a daily average of 30.4 gives 70, 30 and 30 for the three
			// fields. An average above 100 makes the first field negative, so it is sent as
			// InvalidValue.
			InteractionScreentimeMovement report = new InteractionScreentimeMovement(
				Encode(100d - (usePendingForCurrent ? _dailyAverageMovement.PendingValue : _dailyAverageMovement.Value)),
				Encode(usePendingForCurrent ? _movement.PendingValue : _movement.Value),
				Encode(usePendingForCurrent ? _dailyAverageMovement.PendingValue : _dailyAverageMovement.Value)
			);

			_screenTimeIpcServer.SendScreentimeMovementUpdate(report);
		}

		private void OnLowFreqHeadPosition(object sender, LowFreqHeadPositionData lowFreqHeadPositionData)
		{
			var now = _timeProvider.UtcNow;

			_movementModel.Update(lowFreqHeadPositionData);
			var totalMovement = _movementModel.Movement() * 100.0;

			// Only when Add returns true is the sample also fed to the daily average and a report
			// sent. Reporting is therefore paced by this aggregator rather than by the incoming
			// samples.
			if (_movement.Add(totalMovement, now))
			{
				_dailyAverageMovement.Add(totalMovement, now);
				SendReport();
			}
		}

		/// <summary>
		/// Rebuilding the model drops its queued samples and its smoothed previous value.
		/// </summary>
		private void UpdateSettings(IUserSettings settings)
		{
			UpdateSettings(settings.Screentime.Movement);
			_movementModel = new MovementModel(_timeProvider, settings.Screentime.Movement);
		}

		private void UpdateSettings(Settings.Configuration.Screentime.MovementSettings settings)
		{
			_resamplingPeriod = TimeSpan.FromMilliseconds(settings.ResamplingPeriodMilliseconds);
			// AggregatedValuePeriod is also read as milliseconds, like the resampling period.
			_aggregatedValuePeriod = TimeSpan.FromMilliseconds(settings.AggregatedValuePeriod);
			_movement.ChangePeriodicity(_resamplingPeriod);
			_dailyAverageMovement.ChangePeriodicity(_aggregatedValuePeriod);
		}

		/// <summary>
		/// Rounds to the nearest integer, sending ties to the even neighbour. For example, 2.5
		/// encodes as 2.
		/// </summary>
		private static int Encode(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
			{
				return InvalidValue;
			}

			return (int)Math.Round(value);
		}

		private void SubscribeToStream()
		{
			// The handler is added without a check; the equality guard in OnReportStatusChanged is
			// what prevents a second attachment.
			_headDirectionSubscription.Data += OnLowFreqHeadPosition;
		}

		private void UnsubscribeFromStream()
		{
			_headDirectionSubscription.Data -= OnLowFreqHeadPosition;
		}
	}
}
