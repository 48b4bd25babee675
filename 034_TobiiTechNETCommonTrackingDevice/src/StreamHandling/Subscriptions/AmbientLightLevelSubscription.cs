/*
 * A typed subscription for ambient light level data. It relies on SubscriptionBase to forward data
 * from the shared AmbientLightLevel singleton through the caller's invoker, and adds only the
 * fixed StreamType used to identify it.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class AmbientLightLevelSubscription : SubscriptionBase<AmbientLightLevelData>, IAmbientLightLevelSubscription
    {
        public AmbientLightLevelSubscription(ISingletonStreamSubscription<AmbientLightLevelData> singletonSubscription, IInvoker invoker) :
            base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType =>  StreamType.AmbientLightLevel;
    }
}
