/*
 * Bridges the wrapper's face id state feed, reached through its Internal member, to an ISubscriber
 * callback. Subscribe and Unsubscribe each log a debug line before calling the wrapper, so the
 * entry is written even if that call throws.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class FaceIdStateSubscriber : ISubscriber<FaceIdStateData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public FaceIdStateSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<FaceIdStateData> callback)
        {
            this.LogDebug("Starting face id state subscription");
            // Forwarding through a lambda guards against a null callback on each event.
            _streamEngineWrapper.Internal.FaceIdStateSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending face id state subscription");
            _streamEngineWrapper.Internal.FaceIdStateUnsubscribe();
        }
    }
}
