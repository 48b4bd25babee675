/*
 * A virtual window whose WindowId is another window's id, with its z-order linked to that window.
 */
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public class ZLinkedVirtualWindow : VirtualWindowBase
    {
        public ZLinkedVirtualWindow(string name, Rectangle bounds, string zLinkedWindowId, bool nonOccluding = false, int z = 0)
            : base(name, bounds, nonOccluding, z)
        {
            // Stores the linked window's id rather than this window's own id.
            WindowId = zLinkedWindowId;
        }

        protected override bool IsZLinkedToWindow => true;
    }
}
