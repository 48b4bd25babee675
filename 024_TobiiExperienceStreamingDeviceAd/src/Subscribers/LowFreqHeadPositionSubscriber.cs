/*
 * Adapts the low-frequency head position feed on the wrapper's Partner member to ISubscriber.
 * Subscribe registers a forwarding lambda and Unsubscribe ends the Partner-side subscription; the
 * class holds nothing but the wrapper.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class LowFreqHeadPositionSubscriber : ISubscriber<LowFreqHeadPositionData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public LowFreqHeadPositionSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<LowFreqHeadPositionData> callback)
        {
            this.LogDebug("Starting low freq head position subscription");
            // Because the callback is wrapped, a null one passes through; each sample is then
            // dropped rather than raising an exception.
            _streamEngineWrapper.Partner.LowFreqHeadPositionSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending low freq head position subscription");
            _streamEngineWrapper.Partner.LowFreqHeadPositionUnsubscribe();
        }
    }
}
