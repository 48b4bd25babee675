using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    /// <summary>
    /// Current readiness plus a publisher for its changes.
    /// </summary>
    public interface IReadinessStream
    {
        Readiness Readiness { get; }
        IPublisher<Readiness> ReadinessPublisher { get; }
    }

    /// <summary>
    /// A stream of messages together with its availability and readiness.
    /// </summary>
    public interface IReadinessStream<out TMessage> : IAvailabilityStream<TMessage>, IReadinessStream
    {
    }
}
