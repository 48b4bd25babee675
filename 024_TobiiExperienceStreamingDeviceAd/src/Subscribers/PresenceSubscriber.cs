/*
 * Bridges the presence feed on the wrapper's Partner member to an ISubscriber callback. Subscribe
 * and Unsubscribe log first and then call the matching Partner method; the class keeps no
 * subscription state.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class PresenceSubscriber : ISubscriber<PresenceData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public PresenceSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<PresenceData> callback)
        {
            this.LogDebug("Starting presence subscription");
            // With a null callback, every presence update is discarded inside the lambda.
            _streamEngineWrapper.Partner.PresenceSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending presence subscription");
            _streamEngineWrapper.Partner.PresenceUnsubscribe();
        }
    }
}
