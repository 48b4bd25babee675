/*
 * Connects the wrapper's user presence feed, called directly on the wrapper, to an ISubscriber
 * callback. Subscribe registers a forwarding lambda and Unsubscribe ends it, with no check that
 * Subscribe ran first.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class UserPresenceSubscriber : ISubscriber<UserPresenceData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public UserPresenceSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<UserPresenceData> callback)
        {
            this.LogDebug("Starting user presence subscription");
            // Each update is null-checked against the callback, so a null callback subscribes
            // without error and drops updates.
            _streamEngineWrapper.UserPresenceSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending user presence subscription");
            _streamEngineWrapper.UserPresenceUnsubscribe();
        }
    }
}
