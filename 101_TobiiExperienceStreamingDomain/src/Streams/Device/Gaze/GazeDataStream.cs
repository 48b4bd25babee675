using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.Gaze
{
    /// <summary>
    /// Device gaze samples; not hydrated, as a sample is stale by the time a late receiver gets it.
    /// </summary>
    internal class GazeDataStream : DeviceRawStream<GazeData>
    {
        private const bool EnableHydration = false;

        public GazeDataStream(ISubscriber<GazeData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
