using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    /// Typed views of a stream subscription; null when the subscription is of another stream.
    /// </summary>
    public static class StreamSubscriptionExtensions
    {
        public static IPresenceSubscription AsPresenceSubscription(this IStreamSubscription subscription)
        {
            return subscription as IPresenceSubscription;
        }

        public static IUserPresenceSubscription AsUserPresenceSubscription(this IStreamSubscription subscription)
        {
            return subscription as IUserPresenceSubscription;
        }
    }
}
