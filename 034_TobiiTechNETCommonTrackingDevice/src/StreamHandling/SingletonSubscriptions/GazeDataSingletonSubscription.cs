/*
 * Relays raw gaze samples from the device gaze publisher to the base stream pipeline without
 * changing them. StartSubscription registers this object as a receiver and blocks until
 * registration finishes. The publisher then calls Send for each sample, which reaches OnData
 * through OnGazeData, and EndSubscription unregisters. Samples are buffered by a queue handler
 * constructed with int.MaxValue. No latest value is stored here.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class GazeDataSingletonSubscription : SingletonStreamSubscriptionBase<GazeData>, IReceiver<GazeData>
    {
        public GazeDataSingletonSubscription(IDeviceStreams deviceStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<GazeData>(int.MaxValue))
        {
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start gaze data stream");
            DeviceStreams.Gaze.Publisher.Attach(this).GetAwaiter().GetResult();
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End gaze data stream");
            DeviceStreams.Gaze.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        private void OnGazeData(GazeData data)
        {
            OnData(data);
        }

        /// <summary>
        /// This method has no await, so it runs synchronously inside the publisher's call. An
        /// exception from OnData is captured in the returned task instead of being thrown to the
        /// caller.
        /// </summary>
        public async Task Send(GazeData message)
        {
            OnGazeData(message);
        }
    }
}
