using System.Collections.Generic;

namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard
{
    /// <summary>
    /// Keys sent together, in order (for example LeftCtrl, C).
    /// </summary>
    public class KeyboardInput
    {
        public IList<Key> Keys { get; set; } = new List<Key>();
    }
}
