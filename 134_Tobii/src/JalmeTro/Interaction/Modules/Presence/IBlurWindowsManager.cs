/*
 * Contract for blurring, unblurring and unknown-face alerts, where each call reports success as a
 * bool.
 */
namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
    public interface IBlurWindowsManager
    {
        bool TryBlurScreen();

        bool TryUnblurScreen(bool animate = false);

        bool TryDisplayUnknownFaceAlert();
    }
}
