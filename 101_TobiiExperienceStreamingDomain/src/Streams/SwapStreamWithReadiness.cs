/*
 * Extends the swappable stream with a readiness signal relayed from the current underlying stream.
 * Swap first moves the readiness reference under the shared semaphore, then releases it and lets
 * the base class move the message attachment. SwapReadiness then re-subscribes both the
 * availability and readiness relays to the new stream, so the expected sequence is Swap followed
 * by SwapReadiness.
 */
using System;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    internal class SwapStreamWithReadiness<TMessage> : SwapStream<TMessage>, IReadinessStream<TMessage> where TMessage: class
    {
        private IReadinessStream<TMessage> _underlyingReadinessStream;
        private readonly InboundEndpoint<Readiness> _readinessEndpoint;
        private readonly IOutboundEndpoint<Readiness> _outReadiness = new OutboundEndpoint<Readiness>();
        public IPublisher<Readiness> ReadinessPublisher => _outReadiness;
        /// <summary>
        /// Read from whichever stream is current, so it changes as soon as Swap runs.
        /// </summary>
        public Readiness Readiness => _underlyingReadinessStream.Readiness;

        public SwapStreamWithReadiness(IReadinessStream<TMessage> underlyingStream, bool enableHydration) : base( underlyingStream, enableHydration)
        {
            _underlyingReadinessStream = underlyingStream;
            _readinessEndpoint = new InboundEndpoint<Readiness>(new DirectInvocationExecutor(),Handle);
            _outReadiness.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(this.Readiness);
            };
            _outReadiness.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(this.Readiness);
            };
            _underlyingReadinessStream.ReadinessPublisher.Attach(_readinessEndpoint);
        }

        public async Task Swap(IReadinessStream<TMessage> newStream)
        {
            try
            {
                // Released before base.Swap, which waits on the same one-permit SemaphoreSlim;
                // SemaphoreSlim is not reentrant, so holding it there would block forever.
                await _semaphore.WaitAsync();
                // Only the old readiness subscription is removed here; SwapReadiness attaches to
                // the new stream.
                _underlyingReadinessStream.ReadinessPublisher.Detach(_readinessEndpoint);
                _underlyingReadinessStream = newStream;
            }
            finally
            {
                _semaphore.Release();
            }

            await base.Swap(newStream);
        }

        public async Task SwapReadiness()
        {
            await SwapAvailability();
            await _underlyingReadinessStream.ReadinessPublisher.Attach(_readinessEndpoint);
        }

        private async Task Handle(Readiness readiness)
        {
            // Ignores the received value and sends the current underlying readiness.
            await _outReadiness.Send(_underlyingReadinessStream.Readiness);
        }
    }
}
