/*
 * A virtual window whose constructor sets WindowId to the id of the window it is z-linked to, and
 * whose IsZLinkedToWindow is always true.
 */
namespace Tobii.EyeX
{
    public class ZLinkedVirtualWindow : VirtualWindowInteractorBase
    {
        protected override bool IsZLinkedToWindow
        {
            get { return true; }
        }

        public ZLinkedVirtualWindow(string name, 
            Client.Rect bounds, 
            string zLinkedWindowId, 
            bool nonOccluding = false,
            int z = 0) : base(name, bounds, nonOccluding, z)
        {
            WindowId = zLinkedWindowId;
        }
    }
}
