/*
 * Reports how much the user's head moves, derived from the low-frequency head-position stream, to
 * screentime clients over IPC. Every head sample, valid or not, updates a MovementModel, whose
 * smoothed movement score is scaled by 100. That scaled score feeds both a short-period "last
 * value" aggregate and a longer-period average. Reporting is turned on and off by the screentime
 * command handler, and the stream handler is attached only while reporting is on. A settings
 * change replaces the model, which discards its sample history and smoothing state.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime
{
    using System;
    using Tobii.Tech.NETCommon.Mathematics;
    using Core;
    using Core.Screentime;
    using Settings.AvailabilityControl.ConstraintAttributes;
    using Settings.Configuration;
    using Settings.Configuration.Screentime;
    using Settings.Framework;
    using Settings.IpcContract;
    using Tobii.Tech.NETCommon.Logging;
    using Tobii.Tech.NETCommon.TrackingDevice.API;
    using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
    using Tobii.Tech.NETCommon.Timing;
    using Aggregation;

    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Available, FalseValue = Settings.AvailabilityControl.ConstraintLevel.Disabled)]
    public class MovementFeature : RunnableBase
    {
        /// <summary>
        /// Sent in place of any value that is NaN, infinite or negative after the arithmetic in
        /// SendReport.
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
        /// <summary>
        /// Not readonly, because UpdateSettings swaps in a new instance built from the new
        /// settings.
        /// </summary>
        private MovementModel _movementModel;
        private bool _isReporting;
        private TimeSpan _resamplingPeriod;
        private TimeSpan _aggregatedValuePeriod;

        protected override string FeatureName
        {
            get
            {
                return "Movement";
            }
        }

        public MovementFeature(IUserSettings userSettings, IScreentimeIpcServer screenTimeIpcServer, IScreentimeCommandHandler screenTimeCommandHandler, IStreamManager streamManager, ITimeProvider timeProvider)
            : base(null)
        {
            _screenTimeIpcServer = screenTimeIpcServer;
            _screentimeCommandHandler = screenTimeCommandHandler;
            _timeProvider = timeProvider;
            _headDirectionSubscription = streamManager.Subscribe(StreamType.LowFreqHeadPosition, null, null) as ILowFreqHeadPositionSubscription;
            _movementModel = new MovementModel(_timeProvider, userSettings.Screentime.Movement);
            _movement = new PeriodicallyAggregatedValue(new Last(double.NaN), TimeSpan.FromSeconds(1.0), timeProvider);
            _dailyAverageMovement = new PeriodicallyAggregatedValue(new Average(0.0, 0L), TimeSpan.FromDays(1.0), timeProvider);
            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
            UpdateSettings(userSettings);
        }

        protected override System.Threading.Tasks.Task OnRun()
        {
            _movement.Reset(); // reset before using, in case previous task has errors and is dropped
            _screentimeCommandHandler.RegisterFeature(FeatureIdentifier, OnReportStatusChanged);
            bool flag = _screentimeCommandHandler.IsReporting(FeatureIdentifier);
            this.LogInfo("OnRun() isReporting=" + _isReporting, null);
            SendReport(true);
            // Applies the reporting state read from the command handler through the same path that
            // later status changes use.
            OnReportStatusChanged(flag);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override System.Threading.Tasks.Task OnHalt()
        {
            // Cleared before unsubscribing so that a report already under way is dropped by the
            // check at the top of SendReport.
            _isReporting = false;
            UnsubscribeFromStream();
            _screentimeCommandHandler.UnregisterFeature(FeatureIdentifier);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void OnReportStatusChanged(bool report)
        {
            this.LogInfo("Command received to report data: " + report, null);
            if (_isReporting == report)
            {
                return;
            }
            _isReporting = report;
            // Called after the flag changes. When reporting turns on, this sends the aggregates'
            // current values at once; when it turns off, the early return in SendReport means
            // nothing is sent.
            SendReport(true);
            if (_isReporting)
            {
                SubscribeToStream();
                return;
            }
            UnsubscribeFromStream();
        }

        private void SendReport(bool usePendingForCurrent = true)
        {
            if (!_isReporting)
            {
                return;
            }
            // The report has three fields: 100 minus the daily average, the current value, and the
            // daily average. The first field can go negative and become InvalidValue; for example,
            // a daily average of 130 gives -30. The usePendingForCurrent choice applies to every
            // field here, including the daily ones.
            InteractionScreentimeMovement report = new InteractionScreentimeMovement(Encode(100 - (usePendingForCurrent ? _dailyAverageMovement.PendingValue : _dailyAverageMovement.Value)), Encode((usePendingForCurrent ? _movement.PendingValue : _movement.Value)), Encode(usePendingForCurrent ? _dailyAverageMovement.PendingValue : _dailyAverageMovement.Value));
            _screenTimeIpcServer.SendScreentimeMovementUpdate(report);
        }

        private void OnLowFreqHeadPosition(object sender, LowFreqHeadPositionData lowFreqHeadPositionData)
        {
            DateTime utcNow = _timeProvider.UtcNow;

            // The model is updated even for invalid samples. It records zero movement for them, so
            // movement decays while the head is not tracked.
            _movementModel.Update(lowFreqHeadPositionData);

            // The model's score is scaled by 100. Movement() also advances the model's smoothing
            // state, so it is called exactly once per head sample.
            var sample = _movementModel.Movement() * 100;
            // The same sample goes to both aggregates only when Add returns true. Unlike the
            // distance feature, no invalid marker is ever added here.
            if (_movement.Add(sample, utcNow))
            {
                _dailyAverageMovement.Add(sample, utcNow);
                SendReport(true);
            }
        }

        private System.Threading.Tasks.Task UpdateSettings(IUserSettings settings)
        {
            UpdateSettings(settings.Screentime.Movement);
            // Rebuilds the model, so its queue of recent movements and its smoothed value start
            // again from empty and zero.
            _movementModel = new MovementModel(_timeProvider, settings.Screentime.Movement);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void UpdateSettings(MovementSettings settings)
        {
            _resamplingPeriod = TimeSpan.FromMilliseconds(settings.ResamplingPeriodMilliseconds);
            _aggregatedValuePeriod = TimeSpan.FromMilliseconds(settings.AggregatedValuePeriod);
            _movement.ChangePeriodicity(_resamplingPeriod);
            _dailyAverageMovement.ChangePeriodicity(_aggregatedValuePeriod);
        }

        private static int Encode(double value)
        {
            // NaN, infinity and negative values all map to InvalidValue. Other values are rounded,
            // so 37.6 becomes 38.
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0) 
            {
                return InvalidValue;
            } 
            return (int)Math.Round(value); 
        }

        private void SubscribeToStream()
        {
            // Each call creates a new delegate for the same method. Removal still works because
            // delegates that wrap the same target and method compare equal.
            _headDirectionSubscription.Data += new EventHandler<LowFreqHeadPositionData>(OnLowFreqHeadPosition);
        }

        private void UnsubscribeFromStream()
        {
            _headDirectionSubscription.Data -= new EventHandler<LowFreqHeadPositionData>(OnLowFreqHeadPosition);
        }
    }
}
