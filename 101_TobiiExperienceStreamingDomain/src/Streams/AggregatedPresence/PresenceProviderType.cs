/*
 * Where presence data comes from: the presence stream or HID input.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence
{
    public enum PresenceProviderType
    {
        Presence,
        Hid
    }
}
