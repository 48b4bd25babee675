using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    /// <summary>
    /// The receiving side of a stream: each message sent to it is handed to its handler through
    /// the executor, which decides on which thread and when the handler runs.
    /// </summary>
    public class InboundEndpoint<TMessage> : IReceiver<TMessage>
    {
        private readonly IExecutor _executor;
        private readonly Func<TMessage, Task> _handleMessage;

        public InboundEndpoint(IExecutor executor, Func<TMessage, Task> handleMessage)
        {
            _executor = executor ?? throw new ArgumentNullException(nameof(executor));
            _handleMessage = handleMessage ?? throw new ArgumentNullException(nameof(handleMessage));
        }

        public InboundEndpoint(IExecutor executor, IConsumer<TMessage> consumer)
            : this(executor, consumer.Consume)
        {
        }

        public Task Send(TMessage message)
        {
            return _executor.Push(_handleMessage, message);
        }
    }
}
