/*
 * Which blurred popup shows: none, or snooze or wrong-person variants.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public enum BlurredPopupState
    {
        None = 0,

        PrivacySnooze,
        PrivacyWrongPerson,

        PeekerSnooze,
        PeekerWrongPerson
    }
}
