using System;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging.Extensions
{
    /// <summary>
    /// Makes a consumer of a handler method.
    /// </summary>
    public static class Consumer
    {
        public static IConsumer<TMessage> NewConsumer<TMessage>(Func<TMessage, Task> consume)
        {
            return new DelegateConsumer<TMessage>(consume);
        }

        private sealed class DelegateConsumer<TMessage> : IConsumer<TMessage>
        {
            private readonly Func<TMessage, Task> _consume;

            public DelegateConsumer(Func<TMessage, Task> consume)
            {
                _consume = consume ?? throw new ArgumentNullException(nameof(consume));
            }

            public Task Consume(TMessage message) => _consume(message);
        }
    }
}
