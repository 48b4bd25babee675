/*
 * Receives low-frequency head position samples from the device publisher, smooths the 3D position,
 * and passes the adjusted sample on. StartSubscription registers this object as a receiver and
 * blocks until registration finishes, and EndSubscription unregisters it. Each Send call goes
 * through OnHeadPosition. That method replaces the sample's Position with the One Euro filter
 * output, using the sample timestamp as the time input, and then calls OnData. Output is buffered
 * by a queue handler constructed with int.MaxValue.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class LowFreqHeadPositionSingletonSubscription : SingletonStreamSubscriptionBase<LowFreqHeadPositionData>, IReceiver<LowFreqHeadPositionData>
    {
        private readonly OneEuroFilter3d _filter;
        public LowFreqHeadPositionSingletonSubscription(IDeviceStreams deviceStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<LowFreqHeadPositionData>(int.MaxValue)) 
        {
            // One filter instance holds its smoothing state for the life of this object.
            // EndSubscription does not reset it, so a restarted stream continues from the earlier
            // history.
            _filter = new OneEuroFilter3d();
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start low freq head position stream");
            DeviceStreams.LowFreqHeadPosition.Publisher.Attach(this).GetAwaiter().GetResult();
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End low freq head position stream");
            DeviceStreams.LowFreqHeadPosition.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        private void OnHeadPosition(LowFreqHeadPositionData data)
        {
            // Each component is cast to float before filtering. The incoming message object is
            // modified in place, so whoever else holds that instance also sees the filtered
            // position.
            data.Position = _filter.Filter((float)data.Position.X, (float)data.Position.Y, (float)data.Position.Z, data.Timestamp.Value);
            OnData(data);
        }

        /// <summary>
        /// This method has no await, so it runs synchronously on the publisher's call. An exception
        /// from the filter or from OnData is stored in the returned task.
        /// </summary>
        public async Task Send(LowFreqHeadPositionData message)
        {
            OnHeadPosition(message);
        }
    }
}
