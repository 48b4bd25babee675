/*
 * Presence sample whose GenericStatus maps the nullable PresenceStatus onto the shared generic
 * status. Away and Present map directly, while null or any other value gives Unknown, so the
 * getter always returns a value.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.Presence
{
public class PresenceData : IGenericPresenceData
{
    public Timestamp Timestamp { get; set; }
    public PresenceStatus? Status { get; set; }

    public GenericStatus? GenericStatus
    {
        get
        {
            if (Status == null)
                return AggregatedPresence.GenericStatus.Unknown;

            if (Status == PresenceStatus.Away)
                return AggregatedPresence.GenericStatus.Away;

            if (Status == PresenceStatus.Present)
                return AggregatedPresence.GenericStatus.Present;

            return AggregatedPresence.GenericStatus.Unknown;
        }
    }
}
}
