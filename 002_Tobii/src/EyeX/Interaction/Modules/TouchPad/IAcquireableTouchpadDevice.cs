/*
 * Extends a touchpad device with registering objects that acquire the touchpad.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public interface IAcquireableTouchpadDevice : ITouchpadDevice
	{
		void RegisterAcquirer(IAcquireTouchPad touchPadAcquirer);
	}
}
