using Briteza.Overlays.Core.Models.Types;

namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse
{
    /// <summary>
    /// Where a mouse command acts: at the gaze point (the default), or at <see cref="ScreenPosition"/> (relative to the screen).
    /// </summary>
    public class Location
    {
        public Origin Origin { get; set; }
        public Point ScreenPosition { get; set; }
    }

    public enum Origin
    {
        Gaze,
        Screen,
    }
}
