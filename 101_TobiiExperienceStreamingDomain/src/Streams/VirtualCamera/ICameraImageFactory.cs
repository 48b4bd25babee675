/*
 * Builds virtual camera images, a background from a file and a spinner frame at an offset; each
 * returns success and gives its image through an out parameter.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    internal interface ICameraImageFactory
    {
        bool CreatePrivacyBackgroundImage(string fileName, out VirtualCameraData cameraData);
        bool CreateSpinnerImage(out CameraData cameraData, int spinOffset);
    }
}
