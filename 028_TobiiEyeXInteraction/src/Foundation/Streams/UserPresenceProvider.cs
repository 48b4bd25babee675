/*
 * Adapts the UserPresence device stream, subscribed at construction, into GenericPresenceInfo for
 * the presence pipeline. Start and Stop add and remove the data handler. Each UserPresenceData is
 * converted, tagged with this provider as Sender and forwarded to Callback through the base
 * OnData.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal sealed class UserPresenceProvider : PresenceProviderStreamBase
    {
        public UserPresenceProvider(IStreamManager streamManager)
            : base(streamManager.Subscribe(StreamType.UserPresence))
        {
        }

        public override PresenceProviderType Type => PresenceProviderType.UserPresence;

        public override void Start()
        {
            // If the subscription is not an IUserPresenceSubscription, neither Start nor Stop does
            // anything, so no data is ever forwarded.
            var userPresenceSubscription = StreamSubscription as IUserPresenceSubscription;
            if (userPresenceSubscription == null)
            {
                return;
            }

            userPresenceSubscription.Data += OnData;
        }

        public override void Stop()
        {
            var userPresenceSubscription = StreamSubscription as IUserPresenceSubscription;
            if (userPresenceSubscription == null)
            {
                return;
            }

            userPresenceSubscription.Data -= OnData;
        }

        private void OnData(object sender, UserPresenceData userPresenceData)
        {
            var data = userPresenceData.ToGenericPresenceInfo();
            data.Sender = this;
            OnData(data);
        }
    }
}
