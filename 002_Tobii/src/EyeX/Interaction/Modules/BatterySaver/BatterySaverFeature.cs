/*
 * Switches battery saver mode on and off from power status events and the user's threshold. Levels
 * are compared only while the power source is Offline. A notification fires once at threshold+1 or
 * below, and the mode starts at the threshold or below. The mode stops when the level rises above
 * the threshold or external power returns. The mode state is mirrored into BatterySaver.Activated
 * and recorded as activated and deactivated statistics. A settings change recomputes the
 * notification threshold and replays the last status.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus;

namespace Tobii.EyeX.Interaction.Modules.BatterySaver
{
    public sealed class BatterySaverFeature : RunnableBase
    {
        private readonly IRecordStatistics _recordStatistics;

        private readonly IStream<PowerStatus> _batteryStatusStream;
        private readonly InboundEndpoint<PowerStatus> _batteryStatusEndpoint;

        private readonly IUserSettings _userSettings;

        private readonly IBatterySaverModeHandler _batterySaverHandler;

        private readonly INotificationLauncher _notificationLauncher;

        private PowerStatus _lastBatteryStatus;
        private bool _notificationLaunched;
        private bool _batterySaverModeActivated;
        private int _notificationThreshold;

        protected override string FeatureName => "Battery Saver";

        public BatterySaverFeature(IStream<PowerStatus> batteryStatusStream,
            IUserSettings userSettings,
            IBatterySaverModeHandler batterySaverHandler,
            INotificationLauncher notificationLauncher,
            IRecordStatistics recordStatistics)
        {
            _recordStatistics = recordStatistics;

            _batteryStatusStream = batteryStatusStream;
            _batteryStatusEndpoint = new InboundEndpoint<PowerStatus>(new DirectInvocationExecutor(), Handle);

            _notificationLauncher = notificationLauncher;
            _userSettings = userSettings;
            _batterySaverHandler = batterySaverHandler;
        }

        protected override async Task OnRun()
        {
            // Each run starts clean, so OnUserSettingsUpdated cannot replay a status left over
            // from an earlier run.
            _lastBatteryStatus = null;
            _notificationLaunched = false;
            _batterySaverModeActivated = false;

            SetNotificationThreshold();

            // Subscribing before attaching means a settings change can arrive before any status.
            // In that case only the threshold is recomputed, because _lastBatteryStatus is still
            // null.
            _userSettings.SettingsUpdated += OnUserSettingsUpdated;

            await _batteryStatusStream.Publisher.Attach(_batteryStatusEndpoint);
        }

        protected override async Task OnHalt()
        {
            _userSettings.SettingsUpdated -= OnUserSettingsUpdated;

            _batteryStatusStream.Publisher.Detach(_batteryStatusEndpoint);

            // The mode is stopped on every halt, but the deactivated statistic below is recorded
            // only if this feature had activated it.
            _batterySaverHandler.StopBatterySaverMode();

            _userSettings.BatterySaver.Activated = false;

            if (_batterySaverModeActivated)
            {
                _recordStatistics.Record("batterysaver.deactivated");
            }
            await Task.CompletedTask;
        }

        private async Task Handle(PowerStatus batteryStatus)
        {
            _lastBatteryStatus = batteryStatus;

            if (_lastBatteryStatus.PowerSource == PowerSource.Offline)
            {
                // Example with Threshold 20: the notification fires at level 21 or below, and the
                // mode starts at 20 or below. The notification therefore comes one step earlier.
                // _notificationLaunched limits it to one notification until the level rises above
                // the threshold or power returns.
                if (_lastBatteryStatus.BatteryLevel <= _notificationThreshold && !_notificationLaunched && _userSettings.BatterySaver.NotificationEnabled)
                {
                    this.LogInfo("Launching battery saver mode notification");
                    _notificationLauncher.ShowNotification(NotificationType.BatterySaverActive);
                    _notificationLaunched = true;
                }

                if (_lastBatteryStatus.BatteryLevel <= _userSettings.BatterySaver.Threshold)
                {
                    if (!_batterySaverModeActivated)
                    {
                        this.LogInfo("Activate battery saver mode");
                        _batterySaverHandler.StartBatterySaverMode();
                        _batterySaverModeActivated = true;
                        _userSettings.BatterySaver.Activated = true;
                        _recordStatistics.Record("batterysaver.activated");
                    }
                }
                else if (_batterySaverModeActivated)
                {
                    this.LogInfo("Deactivate battery saver mode");
                    DeactivateBatterySaverMode();
                    // Re-arming only here and on external power means a later drop back to
                    // threshold+1 or below notifies again.
                    _notificationLaunched = false;
                }
            }
            else
            {
                if (_batterySaverModeActivated)
                {
                    this.LogInfo("Deactivate battery saver mode");
                    DeactivateBatterySaverMode();
                }
                // Connecting power always re-arms the notification, even if the mode was never
                // activated.
                _notificationLaunched = false;
            }
            await Task.CompletedTask;
        }

        private void DeactivateBatterySaverMode()
        {
            _batterySaverHandler.StopBatterySaverMode();
            _batterySaverModeActivated = false;
            _userSettings.BatterySaver.Activated = false;
            _recordStatistics.Record("batterysaver.deactivated");
        }

        private async Task OnUserSettingsUpdated(object sender, Settings.Framework.SettingsUpdatedEventArgs args)
        {
            SetNotificationThreshold();
            // Replaying the last status applies a changed threshold or notification setting at
            // once, instead of waiting for the next power event.
            if (_lastBatteryStatus != null)
                await Handle(_lastBatteryStatus);
        }

        private void SetNotificationThreshold()
        {
            _notificationThreshold = _userSettings.BatterySaver.Threshold + 1;
        }
    }
}
