/*
 * Groups a touchpad device and its event source behind one service.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public interface ITouchpadService
	{
		ITouchpadDevice Device { get; }
		ITouchpadEvents Events { get; }
	}
}
