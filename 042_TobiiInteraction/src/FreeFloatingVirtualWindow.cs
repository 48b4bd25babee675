/*
 * A virtual window whose WindowId is its own generated id and whose z-order is not linked to
 * another window.
 */
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class FreeFloatingVirtualWindow : VirtualWindowBase
    {
        public FreeFloatingVirtualWindow(string name, Rectangle bounds, bool nonOccluding = false, int z = 0)
            : base(name, bounds, nonOccluding, z)
        {
            WindowId = Id;
        }

        protected override bool IsZLinkedToWindow => false;
    }
}
