/*
 * Base stream: only a covariant publisher that receivers attach to.
 */
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    public interface IStream<out TMessage> 
    {
        IPublisher<TMessage> Publisher { get; }
    }
}
