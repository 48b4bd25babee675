/*
 * Presence device stream with hydration on, so a receiver attaching later gets the last presence
 * sample immediately.
 */
using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.Presence
{
internal class PresenceStream : DeviceRawStream<PresenceData>
{
    private const bool EnableHydration = true;

    public PresenceStream(ISubscriber<PresenceData> subscriber, bool isAvailable)
        : base(subscriber, EnableHydration, isAvailable)
    {
    }
}
}
