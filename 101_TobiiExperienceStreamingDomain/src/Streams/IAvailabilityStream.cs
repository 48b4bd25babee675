using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    /// <summary>
    /// Current availability plus a publisher for its changes.
    /// </summary>
    public interface IAvailabilityStream
    {
        Availability Availability { get; }
        IPublisher<Availability> AvailabilityPublisher{ get; }        
    }

    /// <summary>
    /// A stream of messages together with its availability.
    /// </summary>
    public interface IAvailabilityStream<out TMessage> : IStream<TMessage>, IAvailabilityStream
    {
    }
}
