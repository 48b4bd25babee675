/*
 * Names four kinds of presence source as enum values, numbered 0 to 3 in declaration order.
 */
namespace Tobii.EyeX.Interaction.Core.Presence
{
    public enum PresenceProviderType
    {
        Presence,
        UserPresence,
        Hid,
        AmbientLightLevel
    }
}
