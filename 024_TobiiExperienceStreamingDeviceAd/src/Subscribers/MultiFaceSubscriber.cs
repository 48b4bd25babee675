/*
 * Routes multi-face data from the wrapper's Internal member to an ISubscriber callback. Subscribe
 * registers the forwarder, and Unsubscribe ends the Internal-side subscription without needing the
 * callback back.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class MultiFaceSubscriber : ISubscriber<MultiFaceData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public MultiFaceSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<MultiFaceData> callback)
        {
            this.LogDebug("Starting low multi face subscription");
            // The callback is null-checked on every frame, so subscribing with null drops all
            // frames instead of failing.
            _streamEngineWrapper.Internal.MultiFaceSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending low multi face subscription");
            _streamEngineWrapper.Internal.MultiFaceUnsubscribe();
        }
    }
}
