using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose
{
    /// <summary>
    /// Device head pose samples; not hydrated, as a sample is stale by the time a late receiver gets it.
    /// </summary>
    internal class HeadPoseStream : DeviceRawStream<HeadPoseData>
    {
        private const bool EnableHydration = false;

        public HeadPoseStream(ISubscriber<HeadPoseData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
