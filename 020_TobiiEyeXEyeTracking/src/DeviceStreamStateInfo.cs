using System.Threading;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Counts, over all trackers of the process, the subscriptions to each device stream.
    /// </summary>
    public class DeviceStreamStateInfo : IDeviceStreamStateInfo
    {
        public IStreamInfo Gaze { get; } = new StreamInfo();
        public IStreamInfo Presence { get; } = new StreamInfo();
        public IStreamInfo HeadPose { get; } = new StreamInfo();
        public IStreamInfo LowFreqHeadPosition { get; } = new StreamInfo();
        public IStreamInfo LowFreqHeadRotation { get; } = new StreamInfo();
        public IStreamInfo FaceId { get; } = new StreamInfo();
        public IStreamInfo MultipleFaces { get; } = new StreamInfo();

        public IPropertyBag ConvertToPropertyBag()
        {
            return new PropertyBagBuilder
            {
                { "gaze", Gaze.ConvertToPropertyBag() },
                { "presence", Presence.ConvertToPropertyBag() },
                { "headPose", HeadPose.ConvertToPropertyBag() },
                { "lowFreqHeadPosition", LowFreqHeadPosition.ConvertToPropertyBag() },
                { "lowFreqHeadRotation", LowFreqHeadRotation.ConvertToPropertyBag() },
                { "faceId", FaceId.ConvertToPropertyBag() },
                { "multipleFaces", MultipleFaces.ConvertToPropertyBag() }
            }.Build();
        }

        private sealed class StreamInfo : IStreamInfo
        {
            private long _subscriptionCount;

            public long SubscriptionCount => Interlocked.Read(ref _subscriptionCount);

            public void RegisterSubscription() => Interlocked.Increment(ref _subscriptionCount);

            public void UnregisterSubscription() => Interlocked.Decrement(ref _subscriptionCount);

            public IPropertyBag ConvertToPropertyBag()
            {
                return new PropertyBagBuilder { { "subscriptionCount", SubscriptionCount } }.Build();
            }
        }
    }
}
