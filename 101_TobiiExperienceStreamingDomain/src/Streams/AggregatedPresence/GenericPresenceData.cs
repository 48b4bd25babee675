/*
 * Presence status shared across providers. Numbering starts at 1, so default(GenericStatus) is 0
 * and matches no member. Inside, Engaged and Active are all aliases of Present.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence
{
    public enum GenericStatus
    {
        Present = 1,
        Away = 2,
        Unknown = 3,
        Inside = Present,
        Engaged = Present,
        Outside = Away,
        NoPresence = Unknown,
        Potential = 4,
        Active = Present
    }

    public interface IGenericPresenceData
    {
        Timestamp Timestamp { get; }
        GenericStatus? GenericStatus { get; }
    }
}
