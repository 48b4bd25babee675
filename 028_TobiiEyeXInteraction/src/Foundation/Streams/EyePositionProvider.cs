/*
 * Wraps one eye-position stream, created from the global stream agent at construction, and
 * subscribes callers' callbacks to it.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.Streams {
    public class EyePositionProvider : IEyePositionProvider
    {
        private readonly EyePositionStream _eyePositionDataStream;

        public EyePositionProvider(GlobalDataStreamAgent streamAgent)
        {
            _eyePositionDataStream = streamAgent.CreateEyePositionStream(true);
        }

        public IDisposable Subscribe(Action<StreamData<EyePositionData>> callback)
        {
            // All subscribers share that single stream, and the handle returned is the stream's
            // own.
            return _eyePositionDataStream.Subscribe(callback);
        }
    }
}
