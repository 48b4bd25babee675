using System.Threading.Tasks;
using Tobii.AvatarCommunication.FaceData;

namespace Tobii.AvatarCommunication.Host
{
    /// <summary>
    /// Host side of the avatar renderer link; the face data and pixel buffer calls expect a started
    /// renderer.
    /// </summary>
    public interface IAvatarHost
    {
        bool IsRunning { get; }

        /// <summary>
        /// Starts the renderer process and establishes communications with it.
        /// </summary>
        Task<bool> Start();

        /// <summary>
        /// Stops the renderer process.
        /// </summary>
        Task Stop();

        /// <summary>
        /// Throws InvalidOperationException when the renderer isn't running.
        /// </summary>
        void SetFaceData(FacialLandmarksData faceData);
        /// <summary>
        /// Returns false when the renderer isn't running or no frame arrived in time.
        /// </summary>
        bool GetPixelBuffer(byte[] buffer);

        /// <summary>
        /// Loades a Ready Player Me avatar.
        /// </summary>
        /// <returns>
        /// True if success, false if failed or timed out (eg. renederer might still succeed) </returns>
        Task<bool> LoadAvatar(string readyPlayerMeAvatarUrl);

        /// <summary>
        /// True only when the renderer acknowledged the setting in time.
        /// </summary>
        Task<bool> SetAvatarCameraSettings(string settingsKey, bool value);

        /// <summary>
        /// Returns (success, value); (false, false) when no reply arrived.
        /// </summary>
        Task<(bool, bool)> GetAvatarCameraSettings(string settingsKey);
    }
}
