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
}
