/*
 * Shows a single notification when the device runs on battery while the battery saver feature is
 * not running. Power status events cache the latest status and trigger a check. A repeating timer
 * with due time and period of 1000 repeats that check, so a halted battery saver feature is
 * noticed even without a new power event. The notification flag is never cleared in this class, so
 * at most one notification is shown per instance, across halts and reruns.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.BatterySaver
{
    public class BatterySaverNotificationFeature : RunnableBase
    {
        protected override string FeatureName => "Battery Saver Notification";

        private readonly IStream<PowerStatus> _batteryStatusStream;
        private readonly InboundEndpoint<PowerStatus> _batteryStatusEndpoint;
        private readonly INotificationLauncher _notificationLauncher;
        private readonly BatterySaverFeature _batterySaverFeature;
        private readonly ITimerFactory _timerFactory;
        private ITimer _timer;

        private PowerStatus _powerStatus;
        private bool _notificationLaunched = false;

        public BatterySaverNotificationFeature(IStream<PowerStatus> batteryStatusStream,
            INotificationLauncher notificationLaunche,
            BatterySaverFeature batterySaverFeature,
            ITimerFactory timerFactory)
        {
            _batteryStatusStream = batteryStatusStream;
            _batteryStatusEndpoint = new InboundEndpoint<PowerStatus>(new DirectInvocationExecutor(), Handle);
            _notificationLauncher = notificationLaunche;
            _batterySaverFeature = batterySaverFeature;
            _timerFactory = timerFactory;
        }

        protected override async Task OnRun()
        {
            await _batteryStatusStream.Publisher.Attach(_batteryStatusEndpoint);
            // OnHalt sets _timer to null, so each run after a halt creates a fresh timer. The null
            // check prevents a second timer within a run.
            if (_timer == null)
            {
                _timer = _timerFactory.Create((_) =>
                {
                    CheckBatterySaverFeatureRunning();
                }, null, 1000, 1000);
            }
        }

        protected override async Task OnHalt()
        {
            _batteryStatusStream.Publisher.Detach(_batteryStatusEndpoint);
            _timer?.Dispose();
            _timer = null;

            await Task.CompletedTask;
        }

        private async Task Handle(PowerStatus batteryStatus)
        {
            _powerStatus = batteryStatus;
            CheckBatterySaverFeatureRunning();

            await Task.CompletedTask;
        }

        private void CheckBatterySaverFeatureRunning()
        {
            var isBatterySaverFeatureRunning = _batterySaverFeature.IsRunning;

            // Before the first power event _powerStatus is null, so timer ticks do nothing. The
            // cached status is not cleared on halt, so the next run's timer can act on it at once.
            if (!_notificationLaunched && !isBatterySaverFeatureRunning && _powerStatus != null && _powerStatus.PowerSource == PowerSource.Offline)
            {
                this.LogInfo("Battery saver feature is disabled while power cable is not connected.");
                _notificationLauncher.ShowNotification(NotificationType.BatterySave);
                _notificationLaunched = true;
            }
        }
    }
}
