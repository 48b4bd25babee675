/*
 * Connects the wrapper's gaze data feed, called directly on the wrapper, to an ISubscriber
 * callback. Subscribe hands the wrapper a lambda that forwards each GazeData, and Unsubscribe ends
 * the wrapper's gaze subscription.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;

namespace Tobii.Experience.Streaming.DeviceAdapter.Subscribers
{
    internal class GazeDataSubscriber : ISubscriber<GazeData>
    {
        private readonly IStreamEngineWrapper _streamEngineWrapper;

        public GazeDataSubscriber(IStreamEngineWrapper streamEngineWrapper)
        {
            _streamEngineWrapper = streamEngineWrapper;
        }

        public void Subscribe(Action<GazeData> callback)
        {
            this.LogDebug("Starting gaze data subscription");
            // The null check runs on every sample, so a null callback silently drops gaze data.
            _streamEngineWrapper.GazeDataSubscribe(data => callback?.Invoke(data));
        }

        public void Unsubscribe()
        {
            this.LogDebug("Ending gaze data subscription");
            _streamEngineWrapper.GazeDataUnsubscribe();
        }
    }
}
