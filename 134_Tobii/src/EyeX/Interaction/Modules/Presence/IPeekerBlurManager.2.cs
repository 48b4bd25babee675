namespace Tobii.EyeX.Interaction.Modules.Presence
{
    using Tobii.Tech.NETCommon.TrackingDevice.API;

    /// <summary>
    /// The PeekerBlurManager interface.
    /// </summary>
    public interface IPeekerBlurManager
    {
        /// <summary>
        /// Blurs screen
        /// </summary>
        /// <returns>
        /// Whether the screen was blurred successfully
        /// </returns>
        bool TryPeekerBlurScreen();

        /// <summary>
        /// Unblurs screen
        /// </summary>
        /// <returns>
        /// Whether the screen was unblurred successfully
        /// </returns>
        bool TryPeekerUnblurScreen();

        /// <summary>
        /// Turns on/off peeker presence 
        /// </summary>
        /// <param name="state">
        /// True to turn on false to turn of presence.
        /// </param>
        void SetPeekerPresenceMapOnOff(bool state);

        /// <summary>
        /// Turns on/off peeker detection 
        /// </summary>
        /// <param name="state">
        /// True to turn on false to turn off detection.
        /// </param>
        void SetPeekerDetectionOnOff(bool state);

        /// <summary>
        /// Provides a callback for manager to run tasks.
        /// </summary>
        /// <param name="faces">
        /// Faces found.
        /// </param>
        void Tick(FaceData[] faces);

        /// <summary>
        /// Blurs the screen while showing unknown face detection alert.
        /// </summary>
        /// <returns>
        /// Whether the screen was blurred successfully.
        /// </returns>
        bool TryPeekerDisplayUnknownFaceAlert();
    }
}
