/*
 * Declares creating an instance of any requested type and releasing touchpad behaviors.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
	public interface ITouchPadBehaviorFactory
	{
		T Create<T>();
		void Release(ITouchPadBehavior touchPadState);
	}
}
