using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks
{
    /// <summary>
    /// Device 3D facial landmark samples; not hydrated.
    /// </summary>
    internal class FacialLandmarks3dStream : DeviceRawStream<FacialLandmarks3dData>
    {
        private const bool EnableHydration = false;

        public FacialLandmarks3dStream(ISubscriber<FacialLandmarks3dData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
