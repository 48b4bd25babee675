using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    /// <summary>
    /// The sending side of a stream: receivers attach through the publisher, the owner sends to
    /// all of them and watches them come and go. It is itself a receiver, so it can be attached to
    /// another publisher to pass that publisher's messages on.
    /// </summary>
    public interface IOutboundEndpoint<TMessage> : IPublisher<TMessage>, IOutboundEndpointWatcher<TMessage>, IReceiver<TMessage>
    {
    }
}
