/*
 * Blur manager for privacy blur, with blur, unblur and an unknown-face alert.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	public interface IPrivacyBlurManager : IBlurManager
	{
		void RequestPrivacyScreenBlur();
		void RequestPrivacyScreenUnblur();
		void ShowPrivacyScreenUnknownFaceAlert();
	}
}
