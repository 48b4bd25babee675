// Stands in for the host app's gaze region interaction (the host is not in the tree).
using System;
using System.Windows;
using Briteza.EyeTracking.RegionInteraction.Models.EventArgs;

namespace Briteza.EyeTracking.RegionInteraction
{
    /// <summary>
    /// Screen regions, keyed by their UI element, that gaze focuses and activates.
    /// </summary>
    public interface IRegionInteraction
    {
        /// <summary>Adds a region for the element over the area (screen pixels); null when the area is empty.</summary>
        InteractionRegion Add(object element, Rect area, IFeedback feedback);
        void Remove(object element);
        void Clear();
        InteractionRegion GetRegion(object element);
        void AddFocusChangedCallback(object element, EventHandler<FocusChangedEventArgs> callback);
        void AddActivationCallback(object element, EventHandler<ActivationEventArgs> callback);
    }

    /// <summary>Shows a region's focus to the user.</summary>
    public interface IFeedback
    {
        void OnFocusChanged(bool hasGaze);
    }
}
