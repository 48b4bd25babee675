using System;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs;
using Briteza.Overlays.Core.Models.Overlays.Regions.Triggers;

namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands
{
    /// <summary>
    /// What a region does: the input it sends when its trigger fires, and the page it opens
    /// (<see cref="Guid.Empty"/> for none).
    /// </summary>
    public class Action
    {
        public Trigger Trigger { get; set; }
        public Input Input { get; set; }
        public Guid NavigateToPageId { get; set; }
    }
}
