/*
 * Counts subscriptions to one stream through register and unregister calls, and converts to a
 * property bag.
 */
namespace Tobii.EyeX.EyeTracking
{
    public interface IStreamInfo : Common.PropertyBag.IPropertyBagConvertible
    {
        long SubscriptionCount { get; }

        void RegisterSubscription();

        void UnregisterSubscription();
    }
}
