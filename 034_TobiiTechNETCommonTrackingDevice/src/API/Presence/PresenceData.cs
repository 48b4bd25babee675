/*
 * Pairs a timestamp with a presence status that may be null.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.Presence
{
    public class PresenceData
    {
        public Timestamp Timestamp { get; set; }
        public PresenceStatus? Status { get; set; }
    }
}
