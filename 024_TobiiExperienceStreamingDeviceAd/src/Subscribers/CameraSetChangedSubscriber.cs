/*
 * Turns the wrapper's parameterless remote-cameras-changed notification into a
 * CameraSetChangedData stream. Subscribe registers through the wrapper's Internal member, and
 * Unsubscribe ends it there.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class CameraSetChangedSubscriber : ISubscriber<CameraSetChangedData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public CameraSetChangedSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<CameraSetChangedData> callback)
        {
            this.LogDebug("Starting camera set changed subscription");
            // The engine notification carries no payload, so each one yields a fresh, empty
            // CameraSetChangedData. With a null callback, every notification is a no-op.
            _streamEngineWrapper.Internal.RemoteCamerasChangedSubscribe(() => callback?.Invoke(new CameraSetChangedData()));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending camera set changed subscription");
            _streamEngineWrapper.Internal.RemoteCamerasChangedUnsubscribe();
        }
    }
}
