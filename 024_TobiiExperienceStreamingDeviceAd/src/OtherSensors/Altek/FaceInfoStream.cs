/*
 * Wraps a FaceInfo subscriber as a raw device stream, passing the caller's availability flag
 * through and false as the other base argument.
 */
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class FaceInfoStream : DeviceRawStream<FaceInfo>
    {
        public FaceInfoStream(ISubscriber<FaceInfo> subscriber, bool isAvailable) :

            base(subscriber, false, isAvailable)
        {
        }
    }
}
