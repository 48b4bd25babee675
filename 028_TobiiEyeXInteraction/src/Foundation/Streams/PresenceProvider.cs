/*
 * Adapts the device Presence stream into GenericPresenceInfo for the presence pipeline. The stream
 * is subscribed in the constructor, but readings reach Callback only between Start and Stop, which
 * add and remove the handler. Each PresenceData is converted, stamped with this provider as Sender
 * and forwarded through the base OnData.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal sealed class PresenceProvider : PresenceProviderStreamBase
    {
        public PresenceProvider(IStreamManager streamManager)
            : base(streamManager.Subscribe(StreamType.Presence))
        {

        }

        public override PresenceProviderType Type => PresenceProviderType.Presence;

        public override void Start()
        {
            var presenceSubscription = StreamSubscription as IPresenceSubscription;
            // A subscription of another kind is ignored without error, which leaves the provider
            // inert.
            if (presenceSubscription == null)
            {
                return;
            }

            presenceSubscription.Data += OnData;
        }

        public override void Stop()
        {
            var presenceSubscription = StreamSubscription as IPresenceSubscription;
            if (presenceSubscription == null)
            {
                return;
            }

            presenceSubscription.Data -= OnData;
        }


        private void OnData(object sender, PresenceData presenceData)
        {
            var data = presenceData.ToGenericPresenceInfo();
            data.Sender = this;
            OnData(data);
        }
    }
}
