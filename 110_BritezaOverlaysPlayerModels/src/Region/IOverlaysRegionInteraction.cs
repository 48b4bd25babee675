using System;

namespace Briteza.Overlays.Player.Models.Region
{
    /// <summary>
    /// Links each region to its rendering; the player supplies the callbacks and the UI decides
    /// when to call them.
    /// </summary>
    public interface IOverlaysRegionInteraction
    {
        /// <summary>
        /// Associate UI rendering for an overlays region with the necessary methods to update the region's state.
        /// </summary>
        /// <param name="region">Overlays region to link to UI rendering.</param>
        /// <param name="focusAction">Method to call when overlays region is focused.</param>
        /// <param name="unfocusAction">Method to call when overlays region is unfocused.</param>
        /// <param name="activationAction">Method to call when overlays region is activated.</param>
        object RegisterRegion(OverlaysRegion region, Action focusAction, Action unfocusAction, Action activationAction);

        /// <summary>
        /// Call before registering a new page's regions so callbacks for regions no longer shown
        /// are not kept.
        /// </summary>
        void ClearRegions();
    }
}
