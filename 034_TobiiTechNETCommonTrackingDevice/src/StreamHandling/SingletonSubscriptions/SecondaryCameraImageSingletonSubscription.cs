/*
 * Bridges the device's secondary camera image publisher into the singleton subscription base. The
 * base attaches this receiver when the first Data handler arrives and detaches it after the last
 * one leaves. Each received frame is queued through OnData for delivery to the handlers.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class SecondaryCameraImageSingletonSubscription : SingletonStreamSubscriptionBase<CameraData>, IReceiver<CameraData>
    {
        public SecondaryCameraImageSingletonSubscription(IDeviceStreams deviceStreams)
                                                         : base(deviceStreams, new BlockingQueueDataHandler<CameraData>(int.MaxValue))
        {
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start secondary camera image stream");
            // Blocks on the asynchronous attach and reports Ok whenever no exception escapes it.
            DeviceStreams.SecondaryCameraImage.Publisher.Attach(this).GetAwaiter().GetResult();
            return ResultCode.ESupportedStreams_Ok;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End secondary camera image stream");
            DeviceStreams.SecondaryCameraImage.Publisher.Detach(this);
            return ResultCode.ESupportedStreams_Ok;
        }

        private void OnCameraData(CameraData data)
        {
            OnData(data);
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. The frame is only queued here, not yet
        /// delivered to handlers.
        /// </summary>
        public async Task Send(CameraData message)
        {
            OnCameraData(message);
        }
    }
}
