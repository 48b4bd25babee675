/*
 * Relays monitor display state changes from the power settings watcher to stream receivers.
 * Attaching the first receiver subscribes to the watcher and records its current state; detaching
 * the last one unsubscribes. Every change is stored and sent, and receivers that attach later are
 * sent the stored state at once.
 */
using System;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.Experience.Streaming.Domain.Streams.Windows.MonitorDisplayState
{
    public class MonitorDisplayStateData
    {
        /// <summary>
        /// Nullable, though this stream always fills it with a value.
        /// </summary>
        public Domain.Windows.MonitorDisplayState? Status { get; set; }
    }

    internal sealed class MonitorDisplayStateStream : IStream<MonitorDisplayStateData>
    {
        private readonly OutboundEndpoint<MonitorDisplayStateData> _outbound;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private Domain.Windows.MonitorDisplayState _lastMonitorDisplayState;

        public IPublisher<MonitorDisplayStateData> Publisher => _outbound;

        public MonitorDisplayStateStream(IPowerSettingsWatcher powerSettingsWatcher)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
            _outbound = new OutboundEndpoint<MonitorDisplayStateData>();
            _outbound.OnFirstReceiverAttached += async (sender, args) => Start();
            _outbound.OnLastReceiverDetached += (sender, args) => Stop();
            _outbound.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                // A late receiver gets the latest known state, since the change handler updates
                // _lastMonitorDisplayState.
                await receiver.Send(new MonitorDisplayStateData { Status = _lastMonitorDisplayState });
            };
        }

        private void Start()
        {
            this.LogDebug("Starting monitor display state stream");
            // Subscribing before reading the current state means a change arriving in between is
            // still handled and sent.
            _powerSettingsWatcher.MonitorDisplayStateChanged += PowerSettingsWatcherOnMonitorDisplayStateChanged;
            _lastMonitorDisplayState = _powerSettingsWatcher.MonitorDisplayState;
        }

        private void Stop()
        {
            this.LogDebug("Stopping monitor display state stream");
            // The stored state is kept after Stop and is refreshed on the next Start.
            _powerSettingsWatcher.MonitorDisplayStateChanged -= PowerSettingsWatcherOnMonitorDisplayStateChanged;
        }

        private async void PowerSettingsWatcherOnMonitorDisplayStateChanged(Domain.Windows.MonitorDisplayState monitorDisplayState)
        {
            // Stored before sending, so a receiver attaching during the send gets the new state.
            _lastMonitorDisplayState = monitorDisplayState;
            try
            {
                // This is an async void handler, so send failures are caught and logged here.
                await _outbound.Send(new MonitorDisplayStateData { Status = monitorDisplayState });
            }
            catch (Exception e)
            {
                this.LogDebug($"Send error: {e.Message}", e);
            }
        }
    }
}
