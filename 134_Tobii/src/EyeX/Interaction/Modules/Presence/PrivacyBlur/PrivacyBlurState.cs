/*
 * Privacy blur states, with pending steps between Normal and Blurred, plus Locked and Snoozed.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
	public enum PrivacyBlurState
	{
		Normal,
		Locked,
		PendingBlur,
		Blurred,
		BlurredWithFaceId,
		PendingUnBlur,
		Snoozed
	}
}
