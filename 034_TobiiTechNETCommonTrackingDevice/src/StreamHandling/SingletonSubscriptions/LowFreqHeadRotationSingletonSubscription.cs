/*
 * Receives low-frequency head rotation samples from the device publisher, smooths the three
 * rotation components, and passes the adjusted sample on. StartSubscription registers this object
 * as a receiver and blocks until registration finishes, and EndSubscription unregisters it. Each
 * Send call goes through OnHeadRotation. That method overwrites Rotation with the One Euro filter
 * output, driven by the sample timestamp, before calling OnData. Output is buffered by a queue
 * handler constructed with int.MaxValue.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class LowFreqHeadRotationSingletonSubscription : SingletonStreamSubscriptionBase<LowFreqHeadRotationData>, IReceiver<LowFreqHeadRotationData>
    {
        private readonly OneEuroFilter3d _filter;
        public LowFreqHeadRotationSingletonSubscription(IDeviceStreams deviceStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<LowFreqHeadRotationData>(int.MaxValue))
        {
            // This filter keeps its smoothing state across every sample this object receives.
            // EndSubscription does not reset it, so history from before a stop is kept after a
            // restart.
            _filter = new OneEuroFilter3d();
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start low freq head rotation stream");
            DeviceStreams.LowFreqHeadRotation.Publisher.Attach(this).GetAwaiter().GetResult();
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End low freq head rotation stream");
            DeviceStreams.LowFreqHeadRotation.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        private void OnHeadRotation(LowFreqHeadRotationData data)
        {
            // Components are cast to float for the filter. The incoming message is modified in
            // place rather than copied, so the caller's instance also carries the filtered
            // rotation.
            data.Rotation = _filter.Filter((float)data.Rotation.X, (float)data.Rotation.Y, (float)data.Rotation.Z, data.Timestamp.Value);
            OnData(data);
        }

        /// <summary>
        /// This method has no await, so filtering and forwarding run synchronously inside the
        /// publisher's call. Any exception is captured in the returned task.
        /// </summary>
        public async Task Send(LowFreqHeadRotationData message)
        {
            OnHeadRotation(message);
        }
    }
}
