/*
 * Base for stream-backed presence providers; it keeps the subscription passed in at construction
 * so subclasses can cast it to their typed subscription.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using ApiStreamSubscription = Tobii.Tech.NETCommon.TrackingDevice.API.IStreamSubscription;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal abstract class PresenceProviderStreamBase : PresenceProviderBase
    {
        protected readonly ApiStreamSubscription StreamSubscription;

        protected PresenceProviderStreamBase(ApiStreamSubscription streamSubscription)
        {
            StreamSubscription = streamSubscription;
        }
    }
}
