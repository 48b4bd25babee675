/*
 * Tracks the viewer's distance to the screen from the low-frequency head-position stream and
 * pushes it to screentime clients over IPC. Each valid head sample's Z coordinate feeds a
 * short-period "last value" aggregate, and each settled short-period value feeds a longer-period
 * average. Both are encoded to integers and sent together as one report. Reporting is switched on
 * and off by the screentime command handler through OnReportStatusChanged. The stream handler is
 * attached only while reporting, so no samples are processed otherwise. OnRun must run before any
 * report can be sent, and OnHalt undoes its registration.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime
{
    using Core;
    using Core.Screentime;
    using Settings.AvailabilityControl.ConstraintAttributes;
    using Settings.Configuration;
    using Settings.Configuration.Screentime;
    using Settings.Framework;
    using Settings.IpcContract;
    using System;
    using Tobii.Tech.NETCommon.Logging;
    using Tobii.Tech.NETCommon.TrackingDevice.API;
    using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
    using Tobii.Tech.NETCommon.Timing;

    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Available, FalseValue = Settings.AvailabilityControl.ConstraintLevel.Disabled)]
    public class DistanceToScreenFeature : RunnableBase
    {
        /// <summary>
        /// Sentinel sent in a report when a value cannot be encoded, and also pushed into the
        /// short-period aggregate to mark a sample with no valid position.
        /// </summary>
        public const int InvalidValue = int.MaxValue;

        private const InteractionScreentimeFeature FeatureIdentifier = InteractionScreentimeFeature.DistanceToScreen;

        private readonly IScreentimeIpcServer _screenTimeIpcServer;
        private readonly IScreentimeCommandHandler _screentimeCommandHandler;
        private readonly ITimeProvider _timeProvider;
        private ILowFreqHeadPositionSubscription _headDirectionSubscription;
        private readonly SettingsUpdateHandler _settingsUpdateHandler;
        /// <summary>
        /// Holds the last sample seen in each resampling period; it starts as NaN, which Encode
        /// turns into InvalidValue until a real sample arrives.
        /// </summary>
        private readonly Aggregation.PeriodicallyAggregatedValue _distanceToScreenMillimeters;
        /// <summary>
        /// Running average of settled short-period distances over the aggregated period; only
        /// values that are not InvalidValue reach it.
        /// </summary>
        private readonly Aggregation.PeriodicallyAggregatedValue _dailyAverageDistanceToScreenMillimeters;
        private TimeSpan _resamplingPeriod;
        private TimeSpan _aggregatedValuePeriod;
        private bool _isReporting;

        protected override string FeatureName
        {
            get
            {
                return "Distance to screen";
            }
        }

        /// <summary>
        /// The stream subscription is created once here, but OnLowFreqHeadPosition is attached only
        /// while reporting. The 1 second and 1 day periods passed to the aggregates are
        /// placeholders: the UpdateSettings call at the end replaces them with the configured
        /// periods.
        /// </summary>
        public DistanceToScreenFeature(IUserSettings userSettings, IScreentimeIpcServer screenTimeIpcServer, IScreentimeCommandHandler screenTimeCommandHandler, IStreamManager streamManager, ITimeProvider timeProvider)
            : base(null)
        {
            _screenTimeIpcServer = screenTimeIpcServer;
            _screentimeCommandHandler = screenTimeCommandHandler;
            _timeProvider = timeProvider;
            _headDirectionSubscription = streamManager.Subscribe(StreamType.LowFreqHeadPosition, null, null) as ILowFreqHeadPositionSubscription;
            _distanceToScreenMillimeters = new Aggregation.PeriodicallyAggregatedValue(new Aggregation.Last(double.NaN), TimeSpan.FromSeconds(1.0), timeProvider);
            _dailyAverageDistanceToScreenMillimeters = new Aggregation.PeriodicallyAggregatedValue(new Aggregation.Average(0.0, 0L), TimeSpan.FromDays(1.0), timeProvider);
            // Registers UpdateSettings as the callback through which later settings changes reach
            // this feature.
            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
            UpdateSettings(userSettings);
        }

        protected override System.Threading.Tasks.Task OnRun()
        {
            // Registration comes before the IsReporting query, so a status change cannot arrive
            // unseen between the two. The query result is then applied through the same path that
            // the command handler uses.
            _screentimeCommandHandler.RegisterFeature(FeatureIdentifier, OnReportStatusChanged);
            bool flag = _screentimeCommandHandler.IsReporting(FeatureIdentifier);
            this.LogInfo("OnRun() isReporting=" + flag, null);
            OnReportStatusChanged(flag);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override System.Threading.Tasks.Task OnHalt()
        {
            // The flag is cleared first so that a report already under way returns early in
            // SendReport instead of sending after the feature has stopped.
            _isReporting = false;
            UnsubscribeFromLowFrequencyHeadPose();
            _screentimeCommandHandler.UnregisterFeature(FeatureIdentifier);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void SubscribeToLowFrequencyHeadPose()
        {
            _headDirectionSubscription.Data += OnLowFreqHeadPosition;
        }

        private void UnsubscribeFromLowFrequencyHeadPose()
        {
            _headDirectionSubscription.Data -= OnLowFreqHeadPosition;
        }

        private void OnReportStatusChanged(bool report)
        {
            this.LogInfo("isReporting changed to =" + report, null);
            // Repeated commands with the same state are ignored, so the handler is never attached
            // twice or detached when it was not attached.
            if (_isReporting == report)
            {
                return;
            }
            _isReporting = report;
            if (_isReporting)
            {
                // Clears the last-value aggregate so that a value left from an earlier reporting
                // period is not sent in the first report.
                _distanceToScreenMillimeters.Reset();
                SubscribeToLowFrequencyHeadPose();
                // Sends a report at once, so clients get the current state without waiting for the
                // next head sample.
                SendReport(true);
                return;
            }
            // Turning reporting off sends nothing: _isReporting is already false, so SendReport
            // would return early anyway.
            UnsubscribeFromLowFrequencyHeadPose();
        }

        private bool IsValidData(LowFreqHeadPositionData lowFreqHeadPositionData)
        {
            // A non-positive Z is rejected even when the tracker marks the sample as valid, so
            // zero or negative distances never reach the aggregates.
            return lowFreqHeadPositionData.Validity == Validity.Valid && lowFreqHeadPositionData.Position.Z > 0.0;
        }

        private void SendReport(bool usePendingForCurrent = true)
        {
            if (!_isReporting)
            {
                return;
            }
            // The current field uses either the value still being collected (PendingValue) or the
            // last settled one (Value). The daily field always uses the average that is still
            // being collected.
            InteractionScreentimeDistanceToScreen report = new InteractionScreentimeDistanceToScreen(Encode(usePendingForCurrent ? _distanceToScreenMillimeters.PendingValue :_distanceToScreenMillimeters.Value), Encode(_dailyAverageDistanceToScreenMillimeters.PendingValue));
            _screenTimeIpcServer.SendScreentimeDistanceToScreenUpdate(report);
        }

        private void OnLowFreqHeadPosition(object sender, LowFreqHeadPositionData lowFreqHeadPositionData)
        {
            DateTime utcNow = _timeProvider.UtcNow;
            if (IsValidData(lowFreqHeadPositionData))
            {
                double value = lowFreqHeadPositionData.Position.Z;
                // Only when Add returns true is the settled short-period value forwarded to the
                // daily average and reported. Other samples update the aggregate without a report.
                if (_distanceToScreenMillimeters.Add(value, utcNow))
                {
                    double value2 = _distanceToScreenMillimeters.GetValue(utcNow);
                    // Skips the invalid marker added by the branch below, so periods with no valid
                    // head position do not pull the daily average toward int.MaxValue.
                    if (value2 != InvalidValue)
                    {
                        _dailyAverageDistanceToScreenMillimeters.Add(value2, utcNow);
                    }
                    SendReport(true);
                    return;
                }
            }
            else
            {
                // When the short-period value has expired, a report built from the settled Value
                // is sent, and the invalid marker is not added for this sample.
                if (_distanceToScreenMillimeters.CheckHasExpired(utcNow))
                {
                    SendReport(false);
                    return;
                }
                // int.MaxValue passes through Encode unchanged: it is neither NaN nor negative,
                // and it rounds to itself. Clients therefore receive InvalidValue for a period
                // with no valid head position.
                if (_distanceToScreenMillimeters.Add(int.MaxValue, utcNow))
                {
                    SendReport(true);
                }
            }
        }

        private System.Threading.Tasks.Task UpdateSettings(IUserSettings settings)
        {
            UpdateSettings(settings.Screentime.DistanceToScreen);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void UpdateSettings(DistanceToScreenSettings settings)
        {
            // Both periods are configured in milliseconds. Applying them with ChangePeriodicity
            // keeps the existing aggregate objects, unlike MovementFeature, which also rebuilds
            // its model.
            _resamplingPeriod = TimeSpan.FromMilliseconds(settings.ResamplingPeriodMilliseconds);
            _aggregatedValuePeriod = TimeSpan.FromMilliseconds(settings.AggregatedValuePeriod);
            _distanceToScreenMillimeters.ChangePeriodicity(_resamplingPeriod);
            _dailyAverageDistanceToScreenMillimeters.ChangePeriodicity(_aggregatedValuePeriod);
        }

        /// <summary>
        /// NaN, infinity and negative values become InvalidValue. Other values are rounded to the
        /// nearest integer, for example 612.4 becomes 612.
        /// </summary>
        private static int Encode(double value) => double.IsNaN(value) || double.IsInfinity(value) || value < 0.0 ? InvalidValue : (int)Math.Round(value);
    }

}
