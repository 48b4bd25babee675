/*
 * Values start at one, so Away is 2 and Unknown is 3.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.Presence
{
    public enum PresenceStatus
    {
        Present = 1,
        Away,
        Unknown
    }
}
