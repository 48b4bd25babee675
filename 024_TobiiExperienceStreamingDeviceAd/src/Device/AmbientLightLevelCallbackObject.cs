/*
 * Wraps ambient light level callbacks: each incoming struct is copied and handed to the ICaller
 * together with a conversion to AmbientLightLevelData, and the supplied callback receives the
 * converted value. The Callback property holds the delegate to CallbackFn for the lifetime of the
 * instance.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    internal class AmbientLightLevelCallbackObject
    {
        private readonly System.Action<AmbientLightLevelData> _callback;
        private readonly ICaller _caller;

        internal tobii_ambient_light_level_callback_t Callback { get; private set; }

        public AmbientLightLevelCallbackObject(System.Action<AmbientLightLevelData> callback, ICaller caller)
        {
            _callback = callback;
            _caller = caller;
            Callback = CallbackFn;
        }
        private void CallbackFn(ref tobii_ambient_light_level_t ambient_light_level, System.IntPtr user_data)
        {
            // A ref parameter cannot be captured by a lambda, so the struct is copied into a local
            // that the deferred conversion reads.
            var ambient_light_level_copy = ambient_light_level;
            _caller.AddCall(() => ambient_light_level_copy.ToAmbientLightLevelData(), _callback);
        }
    }
}
