/*
 * Camera-image stream with availability, plus an async call that stops the avatar host.
 */
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public interface IAvatarCameraStream : IAvailabilityStream<CameraData>
    {
        Task StopAvatarHost();
    }
}
