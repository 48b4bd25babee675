/*
 * Subscribes to the device face id state stream and passes each state message to the base
 * pipeline, which buffers it in a queue handler built with int.MaxValue. StartSubscription
 * registers this object as a receiver on the device publisher. The publisher then calls Send for
 * each message, and EndSubscription unregisters it. The most recent state is kept in LatestData.
 * Both the constructor and ClearLatestData reset it to a NotActivated status, so a status is
 * available before the first message arrives.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class FaceIdStateSingletonSubscription : SingletonStreamSubscriptionBase<FaceIdStateData>, IReceiver<FaceIdStateData>
    {
        public FaceIdStateSingletonSubscription(IDeviceStreams deviceStreams)
            : base(deviceStreams, new BlockingQueueDataHandler<FaceIdStateData>(int.MaxValue))
        {
            ClearLatestData();
        }

        protected override Experience.Streaming.DeviceAdapter.ResultCode StartSubscription()
        {
            this.LogInfo("Start face id stream");
            // Blocks until the attach task completes. GetResult rethrows any failure directly
            // instead of wrapping it in an AggregateException.
            DeviceStreams.FaceIdState.Publisher.Attach(this).GetAwaiter().GetResult();
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }
        
        protected override Experience.Streaming.DeviceAdapter.ResultCode EndSubscription()
        {
            this.LogInfo("End face id stream");
            DeviceStreams.FaceIdState.Publisher.Detach(this);
            return Experience.Streaming.DeviceAdapter.ResultCode.Success;
        }

        public Task Send(FaceIdStateData message)
        {
            OnFaceIdStateChange(message);
            // Runs synchronously on the publisher's call and returns an already completed task.
            return Task.CompletedTask;
        }

        private void OnFaceIdStateChange(FaceIdStateData faceIdStateData)
        {
            // LatestData is set before OnData runs, so code reached from OnData already reads this
            // message as the latest state.
            LatestData = faceIdStateData;
            OnData(faceIdStateData);
        }

        protected override void ClearLatestData() =>
            LatestData = new FaceIdStateData
            {
                Status = FaceIdStatus.NotActivated
            };
    }
}
