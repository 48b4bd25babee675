/*
 * Delivers secondary camera images, as CameraData, from the wrapper's Partner member to an
 * ISubscriber callback. Subscribe registers a forwarding lambda, and Unsubscribe ends the
 * Partner-side image subscription.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class SecondaryCameraImageSubscriber : ISubscriber<CameraData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public SecondaryCameraImageSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<CameraData> callback)
        {
            this.LogDebug("Starting second camera image subscription");
            // The lambda passes each frame through unchanged and tolerates a null callback, in
            // which case frames are dropped.
            _streamEngineWrapper.Partner.SecondaryCameraImageSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending second camera image subscription");
            _streamEngineWrapper.Partner.SecondaryCameraImageUnsubscribe();
        }
    }
}
