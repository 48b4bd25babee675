/*
 * Subscribes to one custom byte-array stream on the wrapper's Internal member, identified by the
 * id fixed at construction. Subscribe forwards each payload to the callback, and Unsubscribe ends
 * that same id's subscription.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class CustomSubscription : ISubscriber<byte[]>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;
        /// <summary>
        /// Readonly, so Subscribe and Unsubscribe always target the same stream id.
        /// </summary>
        private readonly uint _customStreamId;

        public CustomSubscription(IStreamEngineWrapper streamEngineWrapper, uint customStreamId)
        {
            _streamEngineWrapper = streamEngineWrapper;
            _customStreamId = customStreamId;
        }

        public void Subscribe(Action<byte[]> callback)
        {
            this.LogDebug("Starting custom subscription");
            // A null callback is tolerated; payloads then go nowhere.
            _streamEngineWrapper.Internal.CustomStreamSubscribe(_customStreamId, data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending custom subscription");
            _streamEngineWrapper.Internal.CustomStreamUnsubscribe(_customStreamId);
        }
    }
}
