using System.Collections.Generic;

namespace Briteza.Overlays.Core.Models.Overlays
{
    /// <summary>
    /// An overlay: the pages of regions laid over the screen. The first page is shown first.
    /// </summary>
    public class Overlay
    {
        public List<OverlayPage> Pages { get; set; } = new();
    }
}
