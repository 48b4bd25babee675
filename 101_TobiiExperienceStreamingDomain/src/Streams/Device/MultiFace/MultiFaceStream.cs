/*
 * Device stream for multi-face data with hydration off, so receivers that attach later wait for
 * the next sample.
 */
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace
{
    internal class MultiFaceStream : DeviceRawStream<MultiFaceData>
    {
        private const bool EnableHydration = false;

        public MultiFaceStream(ISubscriber<MultiFaceData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
