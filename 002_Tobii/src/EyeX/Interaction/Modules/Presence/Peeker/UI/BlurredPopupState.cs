/*
 * Which popup, if any, shows over a blurred screen: snooze or wrong-person, in privacy or peeker
 * mode.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public enum BlurredPopupState
    {
        None = 0,
        PrivacySnooze = 1,
        PrivacyWrongPerson = 2,
        PeekerSnooze = 3,
        PeekerWrongPerson = 4
    }
}
