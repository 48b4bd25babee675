/*
 * Declares a runnable pinch touchpad behavior that is initialized with a two-finger validator.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
	public interface ITouchpadPinchBehavior : ITouchPadBehavior, IRunnable, IKnowIfRunning
	{
		void Init( ITwoFingerBehaviorValidator behaviorValidator );
	}
}
