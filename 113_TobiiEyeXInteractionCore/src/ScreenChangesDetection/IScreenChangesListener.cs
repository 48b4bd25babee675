using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    /// <summary>
    /// A client of the screen changes detector: it is told the changed rectangles that intersect its
    /// region of interest (and pass its filter, or the detector's default one when null).
    /// </summary>
    public interface IScreenChangesListener
    {
        Rectangle RegionOfInterest { get; }

        Func<Rectangle, bool> Filter { get; }

        void OnRectanglesChanged(IEnumerable<Rectangle> rectangles);

        /// <summary>
        /// Called before each detection cycle, so the region can follow a moving window.
        /// </summary>
        void UpdateRegionOfInterest();
    }
}
