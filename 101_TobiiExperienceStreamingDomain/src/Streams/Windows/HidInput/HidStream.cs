/*
 * Publishes user presence derived from input activity as a stream of HidData messages. The
 * provider polls only while someone listens: the first attached receiver starts it with the
 * current settings, and the last detached one halts it. Settings updates arrive through an inbound
 * endpoint. They are pushed to the provider when they differ from the stored copy. Each presence
 * change from the provider becomes a Present or Away message sent through the outbound endpoint.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput
{
    internal class HidStream : IStream<HidData>
    {
        private readonly OutboundEndpoint<HidData> _outbound;
        private readonly ISettingsStream<HidStatusStreamSettings> _hidStatusStreamSettingsStream;
        private HidStatusStreamSettings _hidStatusStreamSettings;
        private readonly HidStatusProvider _hidStatusProvider;

        public IPublisher<HidData> Publisher => _outbound;

        public HidStream(ISettingsStream<HidStatusStreamSettings> hidStatusStreamSettingsStream,
                         ILastInputProvider lastInputProvider,
                         ITimerFactory timerFactory)
        {
            _hidStatusStreamSettingsStream = hidStatusStreamSettingsStream;
            // OnHidStatus is the provider's callback, so every presence transition becomes an
            // outbound message.
            _hidStatusProvider = new HidStatusProvider(lastInputProvider, timerFactory, OnHidStatus);
            _outbound = new OutboundEndpoint<HidData>();

            _outbound.OnFirstReceiverAttached += async (sender, args) => Start();
            _outbound.OnLastReceiverDetached += (sender, args) => Stop();

            var hidSettingsInbound = new InboundEndpoint<HidStatusStreamSettings>(new DirectInvocationExecutor(),
                                                                                  HandleMessage);
            // Seeds the stored settings from the settings stream before attaching, so Start has
            // values even if no settings message has arrived.
            _hidStatusStreamSettings = _hidStatusStreamSettingsStream.Settings;
            _hidStatusStreamSettingsStream.Publisher.Attach(hidSettingsInbound);
        }

        private Task HandleMessage(HidStatusStreamSettings settings)
        {
            // Only the two timing fields are compared; an identical update leaves the provider
            // untouched.
            if (_hidStatusStreamSettings.CheckInputInterval == settings.CheckInputInterval &&
                _hidStatusStreamSettings.InputPresentToAbsentTime == settings.InputPresentToAbsentTime)
            {
                // nothing changed -> do nothing
                return Task.CompletedTask;
            }

            _hidStatusStreamSettings = settings;
            // While no receiver is attached the provider stays halted; Start applies the settings.
            if (_outbound.HasAttachedReceivers)
                UpdateHidStatusProviderSettings();
            return Task.CompletedTask;
        }

        private void Start()
        {
            this.LogDebug("Starting hid stream");
            UpdateHidStatusProviderSettings();

            // This check will trigger User Input callback if the current status differs from the initial AtomicBool status in HidStatusProvider
            if (!_hidStatusProvider.IsUserActive())
                OnHidStatus(false);
        }

        private void UpdateHidStatusProviderSettings()
        {
            // Passes the threshold first, then the interval, matching the parameter order of
            // Change.
            _hidStatusProvider.Change(_hidStatusStreamSettings.InputPresentToAbsentTime, _hidStatusStreamSettings.CheckInputInterval);
        }

        private void Stop()
        {
            this.LogDebug("Stopping hid stream");
            // Halting rather than disposing lets a later first receiver restart the same provider.
            _hidStatusProvider.Halt();
        }

        /// <summary>
        /// This is an async void method, so the catch keeps a failed send from escaping it;
        /// failures are only logged.
        /// </summary>
        private async void OnHidStatus(bool isUserActive)
        {
            try
            {
                var presenceStatus = isUserActive ? HidStatus.Present : HidStatus.Away;
                await _outbound.Send(new HidData {Status = presenceStatus, Timestamp = new Timestamp()});
            }
            catch (Exception e)
            {
                this.LogDebug($"Send error: {e.Message}", e);
            }
        }
    }

    public static class HidStatusProviderExtensions
    {
        /// <summary>
        /// A zero threshold passes validation, and the infinite interval makes Change dispose a
        /// running timer.
        /// </summary>
        public static void Halt(this IHidStatusProvider hidStatusProvider) => hidStatusProvider.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
    }
}
