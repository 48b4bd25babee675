/*
 * Forwards head pose samples from the wrapper, called directly rather than through Internal or
 * Partner, to an ISubscriber callback. Unsubscribe needs no callback because it ends the wrapper's
 * head pose subscription as a whole.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class HeadPoseSubscriber : ISubscriber<HeadPoseData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public HeadPoseSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<HeadPoseData> callback)
        {
            this.LogDebug("Starting head pose subscription");
            // Null callbacks are tolerated here; samples then reach no one, but the subscription
            // stays registered until Unsubscribe.
            _streamEngineWrapper.HeadPoseSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending head pose subscription");
            _streamEngineWrapper.HeadPoseUnsubscribe();
        }
    }
}
