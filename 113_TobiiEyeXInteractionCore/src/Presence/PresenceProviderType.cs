/*
 * The sources that presence detection can be based on.
 */
namespace Tobii.EyeX.Interaction.Core.Presence
{
    public enum PresenceProviderType
    {
        Presence,
        UserPresence,
        Hid,
        AmbientLightLevel,
    }
}
