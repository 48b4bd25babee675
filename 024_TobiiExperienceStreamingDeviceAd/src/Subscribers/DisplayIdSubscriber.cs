/*
 * Public ISubscriber over the wrapper's tracked display id feed. Subscribe registers a forwarding
 * lambda directly on the wrapper, and Unsubscribe calls the matching unsubscribe. The class keeps
 * no record of whether a subscription is active.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    public class DisplayIdSubscriber : ISubscriber<DisplayId>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public DisplayIdSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<DisplayId> callback)
        {
            this.LogDebug("Starting tracked display id subscription");
            // The null-conditional call lets a null callback subscribe without failing; updates
            // are then discarded.
            _streamEngineWrapper.DisplayIdSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending tracked display id subscription");
            _streamEngineWrapper.DisplayIdUnsubscribe();
        }
    }
}
