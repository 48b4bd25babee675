/*
 * Groups a touchpad device and its events object behind one service interface.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ITouchpadService
    {
        ITouchpadDevice Device { get; }
        ITouchpadEvents Events { get; }
    }
}
