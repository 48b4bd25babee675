/*
 * Subscribes a callback to the eye position data stream and returns a disposable handle.
 */
using System;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.Gaze
{
    public interface IEyePositionProvider
    {
        IDisposable Subscribe(Action<StreamData<EyePositionData>> callback);
    }
}
