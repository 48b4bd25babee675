/*
 * A runnable gesture detector whose OnNewGesture event delivers a GestureType inside
 * GenericEventArgs. Unknown is listed first, so it is 0 and is what default(GestureType) yields.
 */
using System;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface IGestureDetector : IRunnable
    {
        event EventHandler<GenericEventArgs<GestureType>> OnNewGesture;
    }

    public enum GestureType
    {
        Unknown,
        Scroll,
        Pinch,
    }
}
