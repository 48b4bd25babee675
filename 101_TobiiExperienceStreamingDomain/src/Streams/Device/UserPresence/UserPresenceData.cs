/*
 * User presence sample; GenericStatus maps LookingAway to Away, LookingAtScreen to Present and any
 * other status to Unknown, so the getter always returns a value.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence
{
public class UserPresenceData : IGenericPresenceData
{
    public Timestamp Timestamp { get; set; }
    public UserPresenceStatus Status { get; set; }

    public GenericStatus? GenericStatus
    {
        get
        {
            if (Status == UserPresenceStatus.LookingAway)
                return AggregatedPresence.GenericStatus.Away;

            if (Status == UserPresenceStatus.LookingAtScreen)
                return AggregatedPresence.GenericStatus.Present;

            return AggregatedPresence.GenericStatus.Unknown;
        }
    }
}
}
