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
}
