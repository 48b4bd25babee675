/*
 * Publishes the system power status and keeps re-reading it while the power source is not Online.
 * The first receiver subscribes to power source changes and sends an initial reading. The last
 * receiver unsubscribes and resets the throttled invoker. Update reads the status, schedules a
 * throttled re-read unless the source is Online, then stores and sends the result. Later receivers
 * get the stored value.
 */
using System;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus
{
    internal sealed class PowerStatusStream : IStream<Windows.PowerStatus.PowerStatus>
    {
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IPowerStatusUtils _powerSettingsUtils;
        private readonly ThrottledInvoker _throttledInvoker;
        private readonly OutboundEndpoint<Windows.PowerStatus.PowerStatus> _outbound;
        private Windows.PowerStatus.PowerStatus _lastPowerStatus;

        public IPublisher<Windows.PowerStatus.PowerStatus> Publisher => _outbound;

        public PowerStatusStream(IPowerSettingsWatcher powerSettingsWatcher,
                                 IPowerStatusUtils powerSettingsUtils,
                                 ITimerFactory timerFactory)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
            _powerSettingsUtils = powerSettingsUtils;
            _throttledInvoker = new ThrottledInvoker(timerFactory);
            _outbound = new OutboundEndpoint<Windows.PowerStatus.PowerStatus>();
            _outbound.OnFirstReceiverAttached += async (sender, args) => await Start();
            _outbound.OnLastReceiverDetached += (sender, args) => Stop();
            _outbound.OnSubsequentReceiverAttached += async (sender, receiver) => await receiver.Send(_lastPowerStatus);
        }

        private async Task Start()
        {
            // Cleared so that a reading from an earlier run is not replayed to late receivers
            // before the first update.
            _lastPowerStatus = null;

            _powerSettingsWatcher.PowerSourceChanged += PowerSettingsWatcherOnPowerSourceChanged;

            await Update();
        }

        private void Stop()
        {
            _powerSettingsWatcher.PowerSourceChanged -= PowerSettingsWatcherOnPowerSourceChanged;
            _throttledInvoker.Reset();
        }

        private async Task Update()
        {
            if (_powerSettingsUtils.GetSystemPowerStatus(out var powerStatus))
            {
                // A reading that fails, or shows a source other than Online, schedules another
                // UpdateAndReport through the throttled invoker with a 60-second interval. Each
                // such run makes the same check again, so re-reads keep being scheduled until a
                // reading shows Online.
                if (powerStatus.PowerSource != PowerSource.Online)
                {
                    _throttledInvoker.Trigger(() => { UpdateAndReport().Forget(); },
                                              TimeSpan.FromSeconds(60));
                }
            }
            else
            {
                _throttledInvoker.Trigger(() => { UpdateAndReport().Forget(); },
                                          TimeSpan.FromSeconds(60));
            }

            _lastPowerStatus = powerStatus;
            await _outbound.Send(_lastPowerStatus);
        }

        private async void PowerSettingsWatcherOnPowerSourceChanged(bool status)
        {
            // A true event resets the throttled invoker before the immediate update.
            if (status)
                _throttledInvoker.Reset();

            await UpdateAndReport();
        }

        private async Task UpdateAndReport()
        {
            try
            {
                await Update();
            }
            catch (Exception e)
            {
                // Errors from reading or sending are logged here, which the fire-and-forget calls
                // through Forget rely on.
                this.LogError("Power status update failed", e);
            }
        }
    }
}
