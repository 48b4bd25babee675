namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// The PrivacyBlurManager interface.
    /// </summary>
    public interface IPrivacyBlurManager
    {
        /// <summary>
        /// Blurs screen
        /// </summary>
        /// <returns>
        /// Whether the screen was blurred successfully
        /// </returns>
        bool TryPrivacyBlurScreen();

        /// <summary>
        /// Unblurs screen
        /// </summary>
        /// <param name="animate">
        /// Whether the unblur should be animated
        /// </param>
        /// <returns>
        /// Whether the screen was unblurred successfully
        /// </returns>
        bool TryPrivacyUnblurScreen(bool animate);

        /// <summary>
        /// Blurs the screen while showing Unknown Person alert.
        /// </summary>
        /// <returns>
        /// Whether the screen was blurred successfully
        /// </returns>
        bool TryPrivacyDisplayUnknownFaceAlert();
    }
}
