/*
 * Represents a stream that never produces messages and always reports unavailable and not ready.
 * Its availability and readiness publishers still accept receivers, and each new receiver is sent
 * the constant false value at once. Consumers waiting for an initial state therefore always get
 * one.
 */
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    internal class NullStream<TMessage> : IReadinessStream<TMessage>
    {
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly OutboundEndpoint<Readiness> _outboundReadiness;
        public IPublisher<TMessage> Publisher { get; } = new NullPublisher<TMessage>();
        /// <summary>
        /// Each read builds a new instance, but the value is always false.
        /// </summary>
        public Availability Availability => new Availability(false);
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;
        /// <summary>
        /// Readiness derives from the false availability, so IsReady is false whatever flag is
        /// passed.
        /// </summary>
        public Readiness Readiness => new Readiness(Availability, false);
        public IPublisher<Readiness> ReadinessPublisher => _outboundReadiness;

        public NullStream()
        {
            _outboundAvailability = new OutboundEndpoint<Availability>();
            _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(this.Availability);
            };
            _outboundAvailability.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(this.Availability);
            };

            _outboundReadiness = new OutboundEndpoint<Readiness>();
            _outboundReadiness.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Readiness);
            };
            _outboundReadiness.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Readiness);
            };
        }
    }
}
