/*
 * Maps a nullable GenericStatus onto PresenceStatus: Active and Potential map to their namesakes,
 * while null and every other value become None.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;

namespace Tobii.Tech.NETCommon.TrackingDevice.Extensions
{
    public static class PresenceExtensions
    {
        public static PresenceStatus ToPresenceStatus(this GenericStatus? genericStatus)
        {
            // Null is handled first; the switch below still sends unmatched values to None.
            if (!genericStatus.HasValue)
            {
                return PresenceStatus.None;
            }

            switch (genericStatus)
            {
                case GenericStatus.Active:
                    return PresenceStatus.Active;
                case GenericStatus.Potential:
                    return PresenceStatus.Potential;
                default:
                    return PresenceStatus.None;
            }
        }
    }
}
