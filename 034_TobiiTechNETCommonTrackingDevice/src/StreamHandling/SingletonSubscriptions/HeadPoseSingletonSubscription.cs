/*
 * Relays head pose samples from the device head pose publisher to the base stream pipeline without
 * changing them. StartSubscription registers this object as a receiver and waits synchronously for
 * the registration task. The publisher then calls Send for each sample, which reaches OnData
 * through OnHeadPose, and EndSubscription unregisters. Samples are buffered by a queue handler
 * constructed with int.MaxValue. No latest value is kept.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class HeadPoseSingletonSubscription : SingletonStreamSubscriptionBase<HeadPoseData>, IReceiver<HeadPoseData>
    {
        public HeadPoseSingletonSubscription(IDeviceStreams deviceStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<HeadPoseData>(int.MaxValue))
        {
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start head pose stream");
            DeviceStreams.HeadPose.Publisher.Attach(this).GetAwaiter().GetResult();
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End head pose stream");
            DeviceStreams.HeadPose.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        private void OnHeadPose(HeadPoseData data)
        {
            OnData(data);
        }

        /// <summary>
        /// This method has no await, so the forwarding happens synchronously inside the publisher's
        /// call. Any exception from OnData ends up in the returned task instead of being thrown.
        /// </summary>
        public async Task Send(HeadPoseData message)
        {
            OnHeadPose(message);
        }
    }
}
