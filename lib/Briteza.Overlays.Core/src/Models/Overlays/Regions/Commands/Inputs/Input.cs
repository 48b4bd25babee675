using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse;

namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs
{
    /// <summary>
    /// The input a command sends; either part may be null.
    /// </summary>
    public class Input
    {
        public KeyboardInput Keyboard { get; set; }
        public MouseInput Mouse { get; set; }
    }
}
