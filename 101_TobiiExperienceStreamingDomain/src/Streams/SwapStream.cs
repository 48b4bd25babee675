/*
 * Wraps an underlying stream that can be replaced at runtime while the downstream publishers stay
 * the same. Messages pass from the underlying publisher into _in, are remembered as the last
 * value, and are forwarded to _out; availability changes are relayed separately. _in is attached
 * to the underlying source after the first _out receiver arrives and detached when the last one
 * leaves. Swap moves that attachment to the new stream. A semaphore, shared with the readiness
 * subclass, serializes Start, Stop and Swap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Messaging.Extensions;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    internal class SwapStream<TMessage> : IAvailabilityStream<TMessage>
        where TMessage : class
    {
        /// <summary>
        /// One permit, so only one of Start, Stop or Swap (here or in a subclass) changes the
        /// attachment at a time.
        /// </summary>
        protected readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        private readonly InboundEndpoint<TMessage> _in;
        private readonly IOutboundEndpoint<TMessage> _out = new OutboundEndpoint<TMessage>();
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;
        private readonly IOutboundEndpoint<Availability> _outAvailability = new OutboundEndpoint<Availability>();
        private IAvailabilityStream<TMessage> _underlyingStream;
        /// <summary>
        /// Most recent forwarded message, used only when hydration is enabled; null means nothing
        /// has arrived yet.
        /// </summary>
        private TMessage _lastValue;

        public IPublisher<TMessage> Publisher => _out;

        /// <summary>
        /// Always reads the current underlying stream, so it changes as soon as a swap happens.
        /// </summary>
        public Availability Availability => _underlyingStream.Availability;

        public IPublisher<Availability> AvailabilityPublisher => _outAvailability;

        public SwapStream(IAvailabilityStream<TMessage> underlyingStream, bool enableHydration = false)
        {
            _underlyingStream = underlyingStream;
            _in = new InboundEndpoint<TMessage>(new DirectInvocationExecutor(), Consumer.NewConsumer<TMessage>(Consume));
            _out.OnFirstReceiverAttached += async (sender, obj) =>
            {
                await Start();
            };
            _out.OnLastReceiverDetached += (sender, obj) =>
            {
                Stop();
            };
            // With hydration on, later receivers get the last message immediately. The first
            // receiver instead triggers Start and waits for live messages.
            if (enableHydration)
            {
                _out.OnSubsequentReceiverAttached += async (sender, receiver) =>
                {
                    if (_lastValue != null)
                    {
                        this.LogDebug($"Hydrating: {_lastValue}");
                        await receiver.Send(_lastValue);
                    }
                };
            }
            
            _availabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), Consumer.NewConsumer<Availability>(Consume));
            _outAvailability.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Availability);
            };
            _outAvailability.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Availability);
            };
            // The availability relay is set up in the constructor, whether or not anyone listens
            // to AvailabilityPublisher.
            _underlyingStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        public async Task Swap(IAvailabilityStream<TMessage> newStream)
        {
            try
            {
                await _semaphore.WaitAsync();
                // Detach reports whether _in was attached to the old stream; only in that case is
                // the new stream subscribed.
                bool reattach = _underlyingStream.Publisher.Detach(_in);
                // The old availability subscription is removed, but no new one is made here;
                // SwapAvailability must be called to relay availability from the new stream.
                _underlyingStream.AvailabilityPublisher.Detach(_availabilityEndpoint);
                _underlyingStream = newStream;
                if (reattach)
                {
                    await _underlyingStream.Publisher.Attach(_in);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Call after Swap to subscribe the availability relay to the current underlying stream.
        /// </summary>
        public async Task SwapAvailability()
        {
            await _underlyingStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        private async Task Consume(TMessage message)
        {
            _lastValue = message;
            await _out.Send(message);
        }

        private async Task Consume(Availability availability)
        {
            // Ignores the received value and republishes the current underlying stream's
            // availability.
            await _outAvailability.Send(_underlyingStream.Availability);
        }

        private async Task Start()
        {
            try
            {
                await _semaphore.WaitAsync();
                await _underlyingStream.Publisher.Attach(_in);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void Stop()
        {
            try
            {
                // Blocks synchronously, matching the synchronous detach handler that calls Stop.
                _semaphore.Wait();
                _underlyingStream.Publisher.Detach(_in);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
