/*
 * Pairs a timestamp with a user presence status that cannot be null.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence
{
    public class UserPresenceData
    {
        public Timestamp Timestamp { get; set; }
        public UserPresenceStatus Status { get; set; }
    }
}
