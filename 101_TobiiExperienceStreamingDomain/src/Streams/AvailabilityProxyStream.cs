/*
 * Forwards messages from whichever source in a priority-ordered set is available, and publishes
 * one combined availability that is true when any source is available. Construction subscribes to
 * every source's availability publisher. Each availability change recomputes the combined flag and
 * then, if downstream receivers exist, moves the message endpoint to the first available source.
 * The first downstream receiver triggers source selection, and the last one detaches from the
 * current source. The attached source and the cached availability are shared by the two inbound
 * handlers, which run on their own executors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    internal class AvailabilityProxyStream<TMessage> : IAvailabilityStream<TMessage>
    {
        private readonly OutboundEndpoint<TMessage> _outbound;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly InboundEndpoint<TMessage> _endpoint;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;
        /// <summary>
        /// Index 0 is preferred. For example, with sources [A, B] both available, A is attached and
        /// B is ignored until A becomes unavailable.
        /// </summary>
        private readonly IAvailabilityStream<TMessage>[] _streamsByDescendingPriority;
        /// <summary>
        /// The source whose Publisher currently has _endpoint attached, or null when none is
        /// attached.
        /// </summary>
        private IAvailabilityStream<TMessage> _attachedStream;
        public IPublisher<TMessage> Publisher => _outbound;
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;
        /// <summary>
        /// Starts unavailable, so SetAvailability publishes only once at least one source reports
        /// available; with no sources it stays false.
        /// </summary>
        public Availability Availability { get; private set; } = new Availability(false);

        public AvailabilityProxyStream(IEnumerable<IAvailabilityStream<TMessage>> streamsByDescendingPriority,
            IExecutor executor, IExecutor availabilityExecutor)
        {
            // Copied to an array so the priority order is fixed and the input sequence is
            // enumerated once.
            _streamsByDescendingPriority = streamsByDescendingPriority.ToArray();
            _endpoint = new InboundEndpoint<TMessage>(executor, HandleMessage);
            _availabilityEndpoint = new InboundEndpoint<Availability>(availabilityExecutor, OnAvailabilityChangeToAnyStream);
            _outbound = new OutboundEndpoint<TMessage>();
            _outbound.OnFirstReceiverAttached += async (sender, args) =>
            {
                await Start();
            };
            _outbound.OnLastReceiverDetached += (sender, args) => Stop();

            _outboundAvailability = new OutboundEndpoint<Availability>();
            // New availability receivers get the current combined value immediately instead of
            // waiting for the next change.
            _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Availability);
            };
            _outboundAvailability.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Availability);
            };
            // Not awaited: the constructor can return while the initial computation and the source
            // subscriptions are still running.
            SetupAvailability();
        }

        private async Task SetupAvailability()
        {
           // Computes the combined value before subscribing to any source.
           await SetAvailability();
            foreach (var i in _streamsByDescendingPriority)
            {
                await i.AvailabilityPublisher.Attach(_availabilityEndpoint);
            }
        }

        private async Task SetAvailability()
        {
            // The combined availability is a logical OR over all sources.
            var anyAvailable = _streamsByDescendingPriority.Any(s => s.Availability.Available);
            // Publishes only on transitions; an unchanged result sends nothing to receivers.
            if (anyAvailable == Availability.Available)
            {
                return;
            }

            Availability = new Availability(anyAvailable);

            await _outboundAvailability.Send(Availability);
        }

        /// <summary>
        /// The received value is ignored, and availability is re-read from every source.
        /// </summary>
        private async Task OnAvailabilityChangeToAnyStream(Availability arg)
        {
            await SetAvailability();
            // Runs after the combined flag is updated, so HandleMessage's availability gate
            // already reflects the new state.
            await SelectStream();
        }

        private async Task SelectStream()
        {
            // With no downstream receivers no source is attached; Start repeats this selection
            // when the first receiver arrives.
            if (!_outbound.HasAttachedReceivers)
            {
                return;
            }

            foreach (var source in _streamsByDescendingPriority)
            {
                if (source.Availability.Available)
                {
                    await ReplaceAttachedStream(source);
                    return;
                }
            }
            // No source is available, so messages stop flowing until one becomes available.
            DetachAttachedStream();
        }

        private async Task ReplaceAttachedStream(IAvailabilityStream<TMessage> stream)
        {
            // Keeps the current subscription when the best available source is unchanged, which
            // avoids a detach/attach cycle.
            if (ReferenceEquals(_attachedStream, stream))
            {
                return;
            }
            // Detaching first keeps the endpoint attached to at most one source at a time.
            DetachAttachedStream();
            await stream.Publisher.Attach(_endpoint);
            _attachedStream = stream;
        }

        private void DetachAttachedStream()
        {
            _attachedStream?.Publisher.Detach(_endpoint);
            _attachedStream = null;
        }

        private async Task HandleMessage(TMessage arg)
        {
            // Drops messages while the combined availability is false, such as ones arriving from
            // a source that has just gone unavailable but is not yet detached.
            if (!Availability.Available)
            {
                return;
            }

            await _outbound.Send(arg);
        }

        private async Task Start()
        {
            this.LogDebug($"Starting {typeof(TMessage).Name} proxy stream");
            await SelectStream();
        }

        private void Stop()
        {
            this.LogDebug($"Stopping {typeof(TMessage).Name} proxy stream");
            DetachAttachedStream();
        }
    }
}
