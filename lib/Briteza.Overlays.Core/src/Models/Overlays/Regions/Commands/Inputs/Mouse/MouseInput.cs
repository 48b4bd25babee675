namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse
{
    /// <summary>
    /// A mouse button (or wheel direction), how many clicks, and where.
    /// </summary>
    public class MouseInput
    {
        public MouseButton Button { get; set; }
        public int Clicks { get; set; } = 1;
        public Location Location { get; set; } = new();
    }
}
