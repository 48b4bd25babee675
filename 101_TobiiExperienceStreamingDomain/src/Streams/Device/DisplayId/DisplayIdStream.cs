using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId
{
    /// <summary>
    /// The display the device is set up for. Hydrated so new receivers get the current id at once.
    /// </summary>
    internal class DisplayIdStream : DeviceRawStream<DisplayId>
    {
        private const bool EnableHydration = true;

        public DisplayIdStream(ISubscriber<DisplayId> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
