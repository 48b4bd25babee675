/*
 * A generic subscription whose StreamType is supplied by its creator rather than fixed. One class
 * can therefore wrap any shared singleton subscription that carries a reference-type payload, with
 * delivery handled by SubscriptionBase.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class CustomStreamSubscription<TData> : SubscriptionBase<TData>, ICustomStreamSubscription<TData> 
        where TData : class 
    {
        private readonly StreamType _streamType;

        public CustomStreamSubscription(ISingletonStreamSubscription<TData> singletonSubscription, StreamType streamType, IInvoker invoker) :
            base(singletonSubscription, invoker)
        {
            _streamType = streamType;
        }

        public StreamType StreamType => _streamType;
    }
}
