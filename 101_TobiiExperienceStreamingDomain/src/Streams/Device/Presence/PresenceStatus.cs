/*
 * Device presence state numbered from 1, so zero matches no member; UnKnown and None are aliases
 * of Unknown.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.Presence
{
    public enum PresenceStatus
    {
        Present = 1,
        Away = 2,
        Unknown = 3,
        UnKnown = Unknown,
        Potential = 4,
        Active = Present,
        None = Unknown,
        NotDetected = Away
    }
}
