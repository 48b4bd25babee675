/*
 * Declares creating an instance of any requested type and releasing touchpad states.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public interface ITouchPadStateFactory
	{
		T Create<T>();
		void Release( TouchPadStateBase touchPadState );
	}
}
