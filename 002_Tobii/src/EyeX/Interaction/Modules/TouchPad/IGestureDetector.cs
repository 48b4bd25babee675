using System;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// A gesture detector, which detects pinch and scroll gestures on touchpads.
    /// </summary>
	public interface IGestureDetector : IRunnable, IKnowIfRunning
	{
        /// <summary>
        /// Event for when a gesture is detected.
        /// </summary>
		event EventHandler<GenericEventArgs<GestureType>> OnNewGesture;
	}
}
