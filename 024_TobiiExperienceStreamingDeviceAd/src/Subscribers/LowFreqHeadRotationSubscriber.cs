/*
 * Adapts the low-frequency head rotation feed to ISubscriber, reaching it through the wrapper's
 * Experimental member, the only subscriber here that does so. Subscribe registers a forwarding
 * lambda, and Unsubscribe ends it there.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal  class LowFreqHeadRotationSubscriber : ISubscriber<LowFreqHeadRotationData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public LowFreqHeadRotationSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<LowFreqHeadRotationData> callback)
        {
            this.LogDebug("Starting low freq head rotation subscription");
            // A null callback is accepted; rotation samples then go nowhere until Unsubscribe is
            // called.
            _streamEngineWrapper.Experimental.LowFreqHeadRotationSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending low freq head rotation subscription");
            _streamEngineWrapper.Experimental.LowFreqHeadRotationUnsubscribe();
        }
    }
}
