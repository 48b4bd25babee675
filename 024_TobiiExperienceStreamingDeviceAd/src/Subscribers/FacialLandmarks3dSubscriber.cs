/*
 * Feeds 3D facial landmark data from the wrapper's Partner member into an ISubscriber callback.
 * Subscribe registers the forwarder and Unsubscribe ends it, with no local state to track whether
 * one is active.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class FacialLandmarks3dSubscriber : ISubscriber<FacialLandmarks3dData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public FacialLandmarks3dSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<FacialLandmarks3dData> callback)
        {
            this.LogDebug("Starting facial landmarks 3d subscription");
            // A null callback is accepted; each landmark frame is then dropped inside the lambda.
            _streamEngineWrapper.Partner.FacialLandmark3dSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending facial landmarks 3d subscription");
            _streamEngineWrapper.Partner.FacialLandmark3dUnsubscribe();
        }
    }
}
