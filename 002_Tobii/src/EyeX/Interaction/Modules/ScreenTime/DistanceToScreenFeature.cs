/*
 * Reports the user's distance to the screen over screen-time IPC, but only while reporting is
 * switched on for this feature. The command handler turns reporting on and off through
 * OnReportStatusChanged. Switching on attaches the head-position handler and sends a report at
 * once; switching off detaches the handler. Each head-position sample is checked and fed into a
 * short-window aggregator. When that aggregator accepts a sample, its result also feeds a longer
 * daily average, and both values are encoded as integers and sent. User settings set both
 * aggregation periods, at construction and on later updates.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Screentime;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Screentime;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime
{
    /// <summary>
    /// Distance to screen logic
    /// This class listen to <see cref="_headDirectionSubscription"/> and send distance to screen information via ipc.
    /// Since it requires enabled tracker the <see cref="TrackingDeviceStatusConstraintAttribute"/>
    /// will allow it to run only for enabled tracker.
    /// Device can also be in debug mode so we won't check for device state. That's up to backend to not send data.
    /// </summary>
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Enabled, FalseValue = ConstraintLevel.Never)]
    public class DistanceToScreenFeature : RunnableBase
    {
        /// <summary>
        /// Sentinel for a missing or unusable distance. It is sent over IPC and also fed into the
        /// short-window aggregator when a sample is invalid. Encode maps NaN, infinity and negative
        /// values to it, and a short-window result equal to it is kept out of the daily average.
        /// </summary>
        public const int InvalidValue = int.MaxValue;
        const InteractionScreentimeFeature FeatureIdentifier = InteractionScreentimeFeature.DistanceToScreen;
        readonly IScreentimeIpcServer _screenTimeIpcServer;
        readonly IScreentimeCommandHandler _screentimeCommandHandler;
        readonly ITimeProvider _timeProvider;
        protected override string FeatureName => "Distance to screen";
        ILowFreqHeadPositionSubscription _headDirectionSubscription;
        readonly SettingsUpdateHandler _settingsUpdateHandler;
        /// <summary>
        /// Short-window value built with Last, starting as NaN. Until a sample arrives, Encode
        /// therefore reports it as InvalidValue.
        /// </summary>
        readonly PeriodicallyAggregatedValue _distanceToScreenMillimeters;
        /// <summary>
        /// Longer-window Average of the short-window results. It only ever receives results that
        /// differ from InvalidValue, so periods of absence do not drag the daily figure toward the
        /// sentinel.
        /// </summary>
        readonly PeriodicallyAggregatedValue _dailyAverageDistanceToScreenMillimeters;

        TimeSpan _resamplingPeriod;
        TimeSpan _aggregatedValuePeriod;
        /// <summary>
        /// True while reports are wanted. It guards SendReport and, through OnReportStatusChanged,
        /// the attaching and detaching of the Data handler, so the handler is added at most once
        /// per switch-on.
        /// </summary>
        bool _isReporting;

        public DistanceToScreenFeature(IUserSettings userSettings,
            IScreentimeIpcServer screenTimeIpcServer,
            IScreentimeCommandHandler screenTimeCommandHandler,
            IStreamManager streamManager,
            ITimeProvider timeProvider)
            : base(null)
        {
            _screenTimeIpcServer = screenTimeIpcServer;
            _screentimeCommandHandler = screenTimeCommandHandler;
            _timeProvider = timeProvider;
            // The stream is subscribed once here. Only the Data handler is attached and detached
            // later as reporting toggles.
            _headDirectionSubscription = streamManager.Subscribe(StreamType.LowFreqHeadPosition, null, null) as ILowFreqHeadPositionSubscription;
            _distanceToScreenMillimeters = new PeriodicallyAggregatedValue(
                new Last(double.NaN),
                TimeSpan.FromSeconds(1),
                timeProvider);
            _dailyAverageDistanceToScreenMillimeters = new PeriodicallyAggregatedValue(
                new Average(0.0, 0),
                TimeSpan.FromDays(1),
                timeProvider);
            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
            // Applies the configured periods now, replacing the one-second and one-day starting
            // periods given to the aggregators above.
            UpdateSettings(userSettings);
        }

        protected override Task OnRun()
        {
            // The callback is registered before the current state is read, so a status change
            // between the two calls is not lost. The explicit call then applies the starting
            // state; if the callback already applied it, the equality guard makes the call a
            // no-op.
            _screentimeCommandHandler.RegisterFeature(FeatureIdentifier, OnReportStatusChanged);
            bool isReporting = _screentimeCommandHandler.IsReporting(FeatureIdentifier);
            this.LogInfo($"OnRun() isReporting={isReporting}");
            OnReportStatusChanged(isReporting);
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            // Cleared before anything else, so any later SendReport call sends nothing.
            _isReporting = false;
            UnsubscribeFromLowFrequencyHeadPose();
            _screentimeCommandHandler.UnregisterFeature(FeatureIdentifier);
            return Task.CompletedTask;
        }

        void SubscribeToLowFrequencyHeadPose()
        {
            _headDirectionSubscription.Data += OnLowFreqHeadPosition;
        }

        void UnsubscribeFromLowFrequencyHeadPose()
        {
            _headDirectionSubscription.Data -= OnLowFreqHeadPosition;
        }

        void OnReportStatusChanged(bool report)
        {
            this.LogInfo($"isReporting changed to ={report}");
            // A repeated notification of the same state returns here, which keeps the Data handler
            // from being added twice.
            if (_isReporting == report) return;
            _isReporting = report;
            if (_isReporting)
            {
                // The short-window value is reset before subscribing, so samples from an earlier
                // reporting period do not reach the first report. That report is sent right away
                // instead of waiting for the next sample.
                _distanceToScreenMillimeters.Reset();
                SubscribeToLowFrequencyHeadPose();
                SendReport();
            }
            else
            {
                UnsubscribeFromLowFrequencyHeadPose();
            }
        }


        bool IsValidData(LowFreqHeadPositionData lowFreqHeadPositionData)
        {
            // A sample counts only if the device marks it Valid and its Z coordinate, used as the
            // distance, is positive. A zero or negative distance is therefore rejected.
            return lowFreqHeadPositionData.Validity.Equals(Validity.Valid) && lowFreqHeadPositionData.Position.Z > 0;
        }

        /// <summary>
        /// Sends the current and daily values as rounded integers. The current value comes from
        /// PendingValue by default, or from Value when the caller passes false after the short
        /// window has expired.
        /// </summary>
        void SendReport(bool usePendingForCurrent = true)
        {
            if (!_isReporting) return;
            InteractionScreentimeDistanceToScreen distanceToScreen = new InteractionScreentimeDistanceToScreen(
                Encode(usePendingForCurrent ? _distanceToScreenMillimeters.PendingValue : _distanceToScreenMillimeters.Value),
                Encode(_dailyAverageDistanceToScreenMillimeters.PendingValue));
            _screenTimeIpcServer.SendScreentimeDistanceToScreenUpdate(distanceToScreen);
        }

        /// <summary>
        /// Check is head pass event is valid so we can rely on reaction time of the device. If there is no face detection or we are in
        /// debug mode we will received invalid data. We use <see cref="InvalidValue"/> value for those cases.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="lowFreqHeadPositionData">Head pass data</param>
        void OnLowFreqHeadPosition(object sender, LowFreqHeadPositionData lowFreqHeadPositionData)
        {
            // One timestamp is read per event and passed to every aggregator call, so all of them
            // judge the same instant.
            DateTime now = _timeProvider.UtcNow;
            if (IsValidData(lowFreqHeadPositionData))
            {
                double distanceToScreen = lowFreqHeadPositionData.Position.Z;
                // A report goes out only when Add returns true. The short-window result is then
                // read and, unless it equals the InvalidValue sentinel, added to the daily
                // average.
                if (_distanceToScreenMillimeters.Add(distanceToScreen, now))
                {
                    double averageDistanceToScreen = _distanceToScreenMillimeters.GetValue(now);
                    if (averageDistanceToScreen != InvalidValue)
                    {
                        _dailyAverageDistanceToScreenMillimeters.Add(averageDistanceToScreen, now);
                    }
                    SendReport();
                }
            }
            else
            {
                // For an invalid sample, an expired short window is reported from Value without
                // adding anything. Otherwise InvalidValue is added as a sample, so absence is
                // reported the same way as a distance.
                if (_distanceToScreenMillimeters.CheckHasExpired(now))
                {
                    SendReport(false);
                }
                else if (_distanceToScreenMillimeters.Add(InvalidValue, now))
                {
                    SendReport();
                }
            }
        }

        Task UpdateSettings(IUserSettings settings)
        {
            UpdateSettings(settings.Screentime.DistanceToScreen);
            return Task.CompletedTask;
        }

        void UpdateSettings(DistanceToScreenSettings settings)
        {
            // Both settings are read as milliseconds; for example, a ResamplingPeriodMilliseconds
            // of 1000 gives a one-second short window.
            _resamplingPeriod = TimeSpan.FromMilliseconds(settings.ResamplingPeriodMilliseconds);
            _aggregatedValuePeriod = TimeSpan.FromMilliseconds(settings.AggregatedValuePeriod);
            _distanceToScreenMillimeters.ChangePeriodicity(_resamplingPeriod);
            _dailyAverageDistanceToScreenMillimeters.ChangePeriodicity(_aggregatedValuePeriod);
        }

        static int Encode(double value)
        {
            // NaN, infinity and negative values become InvalidValue; anything else is rounded to
            // the nearest integer. For example, 612.6 becomes 613, while 612.5 becomes 612 because
            // Math.Round rounds halves to even.
            return double.IsNaN(value) || double.IsInfinity(value) || value < 0 ? InvalidValue : (int)Math.Round(value);
        }
    }
}
