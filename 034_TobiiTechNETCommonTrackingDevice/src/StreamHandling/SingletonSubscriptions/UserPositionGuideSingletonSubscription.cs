/*
 * Feeds user position guide samples from the device publisher into the singleton subscription
 * base. The base attaches this receiver on the first Data handler and detaches it after the last
 * one leaves. The stream is typed by the IUserPositionGuideData interface, while the publisher
 * sends concrete UserPositionGuideData. Each message therefore reaches OnData as that interface.
 */
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class UserPositionGuideSingletonSubscription : SingletonStreamSubscriptionBase<IUserPositionGuideData>, IReceiver<UserPositionGuideData>
    {
        public UserPositionGuideSingletonSubscription(IDeviceStreams deviceStreams) : base(deviceStreams, new BlockingQueueDataHandler<IUserPositionGuideData>(int.MaxValue))
        {
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start user position guide stream");
            // Blocks until the asynchronous attach finishes and reports Ok unless it throws.
            DeviceStreams.UserPositionGuide.Publisher.Attach(this).GetAwaiter().GetResult();
            return ResultCode.ESupportedStreams_Ok;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End user position guide stream");
            DeviceStreams.UserPositionGuide.Publisher.Detach(this);
            return ResultCode.ESupportedStreams_Ok;
        }

        private void OnUserPositionGuideData(UserPositionGuideData userPositionGuideData) => OnData(userPositionGuideData);

        /// <summary>
        /// Contains no await, so it completes synchronously once the sample is queued.
        /// </summary>
        public async Task Send(UserPositionGuideData message)
        {
            OnUserPositionGuideData(message);
        }
    }
}
