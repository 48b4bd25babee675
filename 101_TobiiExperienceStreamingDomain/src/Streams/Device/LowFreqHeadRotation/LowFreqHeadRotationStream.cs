using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation
{
    /// <summary>
    /// Device low-frequency head rotation samples; not hydrated.
    /// </summary>
    internal class LowFreqHeadRotationStream : DeviceRawStream<LowFreqHeadRotationData>
    {
        private const bool EnableHydration = false;

        public LowFreqHeadRotationStream(ISubscriber<LowFreqHeadRotationData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
