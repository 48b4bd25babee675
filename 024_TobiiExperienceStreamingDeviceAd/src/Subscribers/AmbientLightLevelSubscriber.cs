/*
 * Adapts the stream engine wrapper's ambient light level feed to ISubscriber. Subscribe registers
 * a forwarding lambda through the wrapper's Internal member, and Unsubscribe ends it there. The
 * class holds no state beyond the wrapper.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class AmbientLightLevelSubscriber : ISubscriber<AmbientLightLevelData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public AmbientLightLevelSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<AmbientLightLevelData> callback)
        {
            this.LogDebug("Starting ambient light data subscription");
            // Because the callback is wrapped, a null callback is accepted; each reading is then
            // dropped, since the null check runs on every reading rather than once here.
            _streamEngineWrapper.Internal.AmbientLightLevelSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending ambient light data subscription");
            _streamEngineWrapper.Internal.AmbientLightLevelUnsubscribe();
        }
    }
}
