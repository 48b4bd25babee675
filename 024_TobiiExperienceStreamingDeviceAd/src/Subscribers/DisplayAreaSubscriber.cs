/*
 * Forwards the wrapper's display area notifications to an ISubscriber callback, calling the
 * wrapper directly rather than through Internal or Partner. Unsubscribe takes no callback, so it
 * ends the wrapper-level display area subscription as a whole.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class DisplayAreaSubscriber : ISubscriber<DisplayArea>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public DisplayAreaSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<DisplayArea> callback)
        {
            this.LogDebug("Starting display area subscription");
            // The lambda checks the callback for null on each notification.
            _streamEngineWrapper.DisplayAreaNotificationsSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending display area subscription");
            _streamEngineWrapper.DisplayAreaNotificationsUnsubscribe();
        }
    }
}
