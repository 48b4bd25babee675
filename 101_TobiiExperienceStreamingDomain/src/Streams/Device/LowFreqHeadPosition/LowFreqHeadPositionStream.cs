using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition
{
    /// <summary>
    /// Device low-frequency head position samples; not hydrated.
    /// </summary>
    internal class LowFreqHeadPositionStream : DeviceRawStream<LowFreqHeadPositionData>
    {
        private const bool EnableHydration = false;

        public LowFreqHeadPositionStream(ISubscriber<LowFreqHeadPositionData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
