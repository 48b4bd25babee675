/*
 * Forwards user position guide data, subscribed directly on the wrapper, to an ISubscriber
 * callback. Unsubscribe calls the wrapper's matching method without the callback, so it ends the
 * wrapper's position guide subscription as a whole.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class UserPositionGuideSubscriber : ISubscriber<UserPositionGuideData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public UserPositionGuideSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<UserPositionGuideData> callback)
        {
            this.LogDebug("Starting user position guide subscription");
            // A null callback is allowed; updates then stop at the lambda.
            _streamEngineWrapper.UserPositionGuideSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending user position guide subscription");
            _streamEngineWrapper.UserPositionGuideUnsubscribe();
        }
    }
}
