/*
 * Holds a current settings value and broadcasts it. Every receiver gets the current value as soon
 * as it attaches. Update replaces the value and sends it to all attached receivers.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    internal class SettingsStream<TMessage> : ISettingsStream<TMessage>
    {
        private readonly OutboundEndpoint<TMessage> _outboundEndpoint;

        private TMessage _settings;
        public TMessage Settings => _settings;
        public IPublisher<TMessage> Publisher => _outboundEndpoint;

        public SettingsStream(TMessage settings)
        {
            _settings = settings;
            _outboundEndpoint = new OutboundEndpoint<TMessage>();
            _outboundEndpoint.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(_settings);
            };
            _outboundEndpoint.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(_settings);
            };
        }

        public async Task Update(TMessage setting)
        {
            // Stored before sending, so a receiver that attaches during the send is hydrated with
            // the new value.
            _settings = setting;
            await _outboundEndpoint.Send(_settings);
        }
    }
}
