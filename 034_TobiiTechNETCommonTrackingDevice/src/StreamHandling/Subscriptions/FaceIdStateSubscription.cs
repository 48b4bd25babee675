/*
 * A typed subscription for face-ID state data. SubscriptionBase forwards data from the shared
 * FaceIdState singleton through the caller's invoker; this class only fixes the data type and the
 * StreamType it reports.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class FaceIdStateSubscription : SubscriptionBase<FaceIdStateData>, IFaceIdStateSubscription
    {
        public FaceIdStateSubscription(ISingletonStreamSubscription<FaceIdStateData> singletonSubscription, IInvoker invoker) :
            base(singletonSubscription, invoker)
        {            
        }

        public StreamType StreamType => StreamType.FaceIdState;
    }
}
