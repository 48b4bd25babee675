namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse
{
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
        ScrollUp,
        ScrollDown,
    }
}
