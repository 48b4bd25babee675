/*
 * Declares a runnable gaze scroll touchpad behavior that is initialized with a two-finger
 * validator.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
	public interface ITouchpadGazeScrollBehavior : ITouchPadBehavior, IRunnable, IKnowIfRunning
	{
		void Init( ITwoFingerBehaviorValidator behaviorValidator );
	}
}
