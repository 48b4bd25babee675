/*
 * Secondary camera image stream with hydration off, so a receiver attaching later gets nothing
 * until the next frame arrives.
 */
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage
{
    internal class SecondaryCameraImageStream : DeviceRawStream<CameraData>
    {
        private const bool EnableHydration = false;

        public SecondaryCameraImageStream(ISubscriber<CameraData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
