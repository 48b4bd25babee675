/*
 * Declares privacy-screen blur and unblur requests plus an alert for an unknown face.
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
