/*
 * Feeds ambient light level readings into the presence pipeline. The constructor subscribes to the
 * AmbientLightLevel stream at once, and Start and Stop attach and detach the data handler. Each
 * reading is converted to GenericPresenceInfo, tagged with this provider as Sender and passed to
 * the base OnData, which invokes Callback.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal sealed class AmbientLightLevelProvider : PresenceProviderStreamBase
    {
        public AmbientLightLevelProvider(IStreamManager streamManager)
            : base(streamManager.Subscribe(StreamType.AmbientLightLevel))
        {
        }

        public override PresenceProviderType Type => PresenceProviderType.AmbientLightLevel;

        public override void Start()
        {
            // If the subscription is not an ambient light subscription, Start does nothing and no
            // reading is ever forwarded.
            var provider = StreamSubscription as IAmbientLightLevelSubscription;

            if (provider == null)
            {
                return;
            }

            provider.Data += OnData;
        }

        public override void Stop()
        {
            var provider = StreamSubscription as IAmbientLightLevelSubscription;

            if (provider == null)
            {
                return;
            }

            provider.Data -= OnData;
        }

        private void OnData(object sender, AmbientLightLevelData ambientLightLevelData)
        {
            var data = ambientLightLevelData.ToGenericPresenceInfo();
            data.Sender = this;
            OnData(data);
        }
    }
}
