/*
 * Explicit values run from one to three, and zero names no status.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence
{
    public enum UserPresenceStatus
    {
        LookingAtScreen = 1,
        LookingAway = 2,
        Unknown = 3
    }
}
