/*
 * Runs screen dimming through the streaming feature API. On run it subscribes to settings changes,
 * pushes the current dim settings and starts the dim feature, and on halt it undoes these steps
 * and records how long the feature was on. A one-slot semaphore lets only one of run, halt and a
 * settings update proceed at a time. Each finished brightness change saves the restore points to
 * user settings as JSON, and these are read back into the next settings push. Statistics are timed
 * from the last start, dim, undim or halt.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Newtonsoft.Json;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public class DimScreenFeature : RunnableBase
    {
        /// <summary>
        /// Seconds taken off the chosen timeout before it is used, so a 60 s setting becomes 59.5
        /// s.
        /// </summary>
        private const double _presenceSignalLatencyMargin = 0.5;

        private readonly IUserSettings _userSettings;
        private readonly IFeatureApi _featureApi;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly INotificationLauncher _notificationLauncher;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Uses the presence timeout when the tracking device reports the Presence capability and
        /// the plain timeout otherwise, then subtracts the margin; it is recomputed on every read.
        /// </summary>
        private double DimTimeout => (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.Presence) ? _userSettings.Presence.DimScreen.DimScreenPresenceTimeoutS : _userSettings.Presence.DimScreen.DimScreenTimeoutS) - _presenceSignalLatencyMargin;

        /// <summary>
        /// Time of the last start, dim, undim or halt; NewDimOrUndimSession measures from it and
        /// moves it forward.
        /// </summary>
        private MonotonicTimestamp _lastDimmingEvent;

        /// <summary>
        /// Set only when settings change, not at start.
        /// </summary>
        private bool _ignoreDisplayRequiredFlag;
        /// <summary>
        /// One-slot semaphore that serializes OnRun, OnHalt and OnUserSettingsUpdated, all of which
        /// await while holding it.
        /// </summary>
        private readonly SemaphoreSlim _startStopLock = new SemaphoreSlim(1, 1);
        private IDimFeature _feature;

        public DimScreenFeature(IUserSettings userSettings, IFeatureApi featureApi, IStatisticsRecorder statisticsRecorder, INotificationLauncher notificationLauncher, ITimerFactory timerFactory, ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider) : base(null)
        {
            _userSettings = userSettings;
            _featureApi = featureApi;
            _statisticsRecorder = statisticsRecorder;
            _notificationLauncher = notificationLauncher;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _timeProvider = timerFactory.TimeProvider;
        }

        protected override string FeatureName => "Dim screen";

        protected override async Task OnRun()
        {
            await _startStopLock.WaitAsync();
            try
            {
                // Subscribed before the first push, so a change that arrives during start waits on
                // the semaphore and then pushes again.
                _userSettings.SettingsUpdated += OnUserSettingsUpdated;
                // Starts the first session at run time, so the first dim or the halt statistic is
                // measured from here.
                _lastDimmingEvent = _timeProvider.Timestamp;

                // Pushed before Start, so the feature starts with the current timeout and the
                // saved restore points.
                await UpdateSettings();

                _feature = _featureApi.DimFeature;
                // The handler is attached before Start, so a change that finishes right after
                // starting is still saved.
                _feature.BrightnessChangeFinished += OnBrightnessChangeFinished;
                await _feature.Start();
            }
            finally
            {
                // Released in finally, so a failing step cannot leave the semaphore held and block
                // later halts and updates.
                _startStopLock.Release();
            }
        }

        protected override async Task OnHalt()
        {
            await _startStopLock.WaitAsync();
            try
            {
                _userSettings.SettingsUpdated -= OnUserSettingsUpdated;

                // Stopped before the handler is detached, so a brightness change that finishes
                // during the stop still saves its restore points.
                await _feature.Stop();

                _feature.BrightnessChangeFinished -= OnBrightnessChangeFinished;

                // Records the seconds since the last start, dim or undim, and makes now the new
                // session start.
                _statisticsRecorder.Record("powerpresence.dimscreen.disabled", NewDimOrUndimSession().TotalSeconds);
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// Builds the whole settings object from the current user settings on every call; the
        /// timeout comes from DimTimeout, and the restore points come from the JSON saved after the
        /// last brightness change.
        /// </summary>
        private async Task UpdateSettings()
        {
            await _featureApi.DimFeature.UpdateSetting(new DimFeatureSettings
            {
                DimTimeOut = TimeSpan.FromSeconds(DimTimeout),
                UndimAnimationDuration = _userSettings.Presence.DimScreen.UniformDimDurationFadeIn,
                DimAnimationDuration = _userSettings.Presence.DimScreen.UniformDimDurationFadeOut,
                HidStatusStreamSettings = new HidStatusStreamSettings
                {
                    CheckInputInterval = _userSettings.Presence.PresenceAggregator.CheckInputInterval,
                    InputPresentToAbsentTime = _userSettings.Presence.PresenceAggregator.InputPresentToAbsentDuration,
                },
                BrightnessRestorePoints = GetBrightnessRestorePoints(),
            });
        }

        private async Task OnUserSettingsUpdated(object sender, Settings.Framework.SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            await _startStopLock.WaitAsync();
            try
            {
                this.LogDebug("User settings changed");

                await UpdateSettings();

                // Read only after the push succeeds; if UpdateSettings throws, this line is
                // skipped and finally still releases the lock.
                _ignoreDisplayRequiredFlag = _userSettings.Presence.DimScreen.IgnoreDisplayRequiredFlag;
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// Returns the time since the previous session boundary and makes now the new boundary; a
        /// dim at 100 s followed by an undim at 160 s records 60 s for the undim.
        /// </summary>
        private TimeSpan NewDimOrUndimSession()
        {
            var now = _timeProvider.Timestamp;
            var timeSinceLastDim = now - _lastDimmingEvent;
            _lastDimmingEvent = now;
            return timeSinceLastDim;
        }

        /// <summary>
        /// Runs as an event handler without taking the semaphore.
        /// </summary>
        private void OnBrightnessChangeFinished(object sender, BrightnessChangeEventArgs e)
        {
            // Restore points are saved on every finished change, including cancelled ones, before
            // the branch below.
            SetBrightnessRestorePoints(e.BrightnessRestorePoints);

            // A cancelled change records no statistic and leaves the session time unchanged.
            if (e.Cancelled)
            {
                this.LogDebug("Cancelled brightness change");
            }
            else if (e.DimState == BrightnessChangeDimState.Dimmed)
            {
                this.LogDebug("Dim completed");

                // The timeout is rounded up for the statistic, so 29.5 s is recorded as 30.
                _statisticsRecorder.Record("powerpresence.dimscreen.activated", NewDimOrUndimSession().TotalSeconds, e.ScreenCount, (int)Math.Ceiling(DimTimeout), _userSettings.Security.BlurScreen.HighPrivacyMode.Mode);
            }
            else
            {
                this.LogDebug($"Undim completed for {e.Cause}");

                // A notification is shown only when the undim had a cause other than the user.
                if (e.Cause != BrightnessChangeCause.User)
                {
                    _notificationLauncher.ShowNotification(NotificationType.UnDimScreen);
                }

                _statisticsRecorder.Record("powerpresence.dimscreen.unactivated", NewDimOrUndimSession().TotalSeconds, e.ScreenCount, false);
            }
        }

        private void SetBrightnessRestorePoints(BrightnessRestorationData brightnessRestorePoints)
        {
            string json = JsonConvert.SerializeObject(brightnessRestorePoints);
            _userSettings.Presence.DimScreen.BrightnessRestorePoints = json;
        }

        /// <summary>
        /// Null or empty stored JSON yields a new, empty BrightnessRestorationData rather than
        /// null.
        /// </summary>
        private BrightnessRestorationData GetBrightnessRestorePoints()
        {
            var result = new BrightnessRestorationData();
            string json = _userSettings.Presence.DimScreen.BrightnessRestorePoints;
            if (!string.IsNullOrEmpty(json))
            {
                result = JsonConvert.DeserializeObject<BrightnessRestorationData>(json);
            }
            return result;
        }
    }
}
