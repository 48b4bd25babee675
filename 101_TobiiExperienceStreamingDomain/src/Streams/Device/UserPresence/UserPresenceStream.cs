/*
 * User presence device stream with hydration on, so late receivers immediately get the last user
 * presence sample.
 */
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence
{
internal class UserPresenceStream : DeviceRawStream<UserPresenceData>
{
    private const bool EnableHydration = true;

    public UserPresenceStream(ISubscriber<UserPresenceData> subscriber, bool isAvailable)
        : base(subscriber, EnableHydration, isAvailable)
    {
    }
}
}
