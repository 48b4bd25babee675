/*
 * Popup kinds shown while blurred: None, or a snooze or wrong-person popup for privacy or peeker.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
	public enum BlurredPopupState
	{
		None,
		PrivacySnooze,
		PrivacyWrongPerson,
		PeekerSnooze,
		PeekerWrongPerson
	}		
}
