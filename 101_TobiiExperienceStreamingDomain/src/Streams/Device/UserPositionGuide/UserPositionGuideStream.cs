/*
 * User-position guide stream with hydration on, so a receiver attaching later is sent the last
 * sample immediately.
 */
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide
{
    internal class UserPositionGuideStream : DeviceRawStream<UserPositionGuideData>
    {
        private const bool EnableHydration = true;

        public UserPositionGuideStream(ISubscriber<UserPositionGuideData> subscriber, bool isAvailable)
            : base(subscriber, EnableHydration, isAvailable)
        {
        }
    }
}
