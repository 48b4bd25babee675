/*
 * Declares the popup-dismiss settings group; each member is paired with the default string used
 * when no value is stored.
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using Framework;

    public interface IPopupDismissSettings
    {
        [Setting("True")]
        bool EnablePopupDismiss { get; set; }

        [Setting("500")]
        int PopupDismissTimeout { get; set; }

        [Setting("100")]
        int PopupReadTimeout { get; set; }

        [Setting("20")]
        int PopupDismissMargin { get; set; }
    }
}
