using Briteza.Overlays.Core.Models.Types;

namespace Briteza.Overlays.Core.Models.Overlays.Regions
{
    /// <summary>
    /// A screen region of a page, placed and sized relative to the screen, with what it shows and does.
    /// </summary>
    public class Region
    {
        public Point Position { get; set; }
        public Size Size { get; set; }
        public UserInterface UserInterface { get; set; }
        public Commands.Action Action { get; set; }
    }
}
