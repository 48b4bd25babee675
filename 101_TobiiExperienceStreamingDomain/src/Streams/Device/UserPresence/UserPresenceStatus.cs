/*
 * Numbered from 1; Away and NotPresent are aliases of LookingAway, and Present is an alias of
 * LookingAtScreen.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence
{
    public enum UserPresenceStatus
    {
        LookingAtScreen = 1,
        LookingAway = 2,
        Unknown = 3,
        Present = LookingAtScreen,
        Away = LookingAway,
        NotPresent = LookingAway
    }
}
