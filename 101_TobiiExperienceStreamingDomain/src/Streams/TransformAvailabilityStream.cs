/*
 * Maps each message from a source stream through a function and republishes the result, passing
 * the source's availability through unchanged. Messages and availability each subscribe to the
 * source lazily: the first receiver attaches and the last receiver detaches. Dispose removes both
 * subscriptions.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    internal class TransformAvailabilityStream<TMessageIn, TMessageOut> : IAvailabilityStream<TMessageOut>, IDisposable
    {
        private readonly Func<TMessageIn, TMessageOut> _transform;
        private readonly IAvailabilityStream<TMessageIn> _source;
        private readonly InboundEndpoint<TMessageIn> _inbound;
        private readonly OutboundEndpoint<TMessageOut> _outbound;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        public IPublisher<TMessageOut> Publisher => _outbound;
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;
        public Availability Availability => _source.Availability;

        public TransformAvailabilityStream(IAvailabilityStream<TMessageIn> source,
            Func<TMessageIn, TMessageOut> transform, bool hydrateSubsequentReceivers = false)
        {
            _transform = transform;
            _source = source;
            _inbound = new InboundEndpoint<TMessageIn>(new DirectInvocationExecutor(), HandleMessage);
            _outbound = new OutboundEndpoint<TMessageOut>(hydrateSubsequentReceivers);
            _outbound.OnFirstReceiverAttached += async (_, receiver) => { await _source.Publisher.Attach(_inbound); };
            _outbound.OnLastReceiverDetached += (_, args) => { _source.Publisher.Detach(_inbound); };
            _outboundAvailability = new OutboundEndpoint<Availability>(true);
            // The outbound availability endpoint is itself attached to the source as a receiver,
            // so source availability goes straight to this stream's receivers without a separate
            // handler.
            _outboundAvailability.OnFirstReceiverAttached += async (_, receiver) => { await _source.AvailabilityPublisher.Attach(_outboundAvailability); };
            _outboundAvailability.OnLastReceiverDetached += (_, _) =>
            {
                _source.AvailabilityPublisher.Detach(_outboundAvailability);
            };
        }

        private async Task HandleMessage(TMessageIn message)
        {
            // If the transform throws, HandleMessage fails before anything is sent.
            await _outbound.Send(_transform(message));
        }

        public void Dispose()
        {
            // Detaches even if receivers remain; they stay attached to the outbound publishers but
            // get no further messages.
            _source.Publisher.Detach(_inbound);
            _source.AvailabilityPublisher.Detach(_outboundAvailability);
        }
    }
}
