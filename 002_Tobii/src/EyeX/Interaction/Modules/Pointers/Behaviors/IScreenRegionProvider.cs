using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Defines various functionality for getting information about monitors connected to the computer.
    /// </summary>
    public interface IScreenRegionProvider
    {
        event EventHandler RegionsChanged;

        /// <summary>
        /// Get the screen region containing a certain point.
        /// </summary>
        /// <param name="position">The point to look at. Specified in absolute coordinates.</param>
        IScreenRegion GetRegionFromPoint(Vector2 position);

        /// <summary>
        /// Get the current screen region.
        /// </summary>
        /// <param name="displayDeviceName">The device name to the monitor to get screen region from.</param>
        /// <param name="point">A point on the monitor to get screen region from. Specified in absolute coordinates.</param>
        IScreenRegion Get(string displayDeviceName, Vector2 point);

        /// <summary>
        /// Select a screen region based on a current screen region and a direction.
        /// </summary>
        /// <param name="current">The current screen region.</param>
        /// <param name="deltaAngle">The delta angle from the current point to the next point as degrees.</param>
        /// <param name="deviceName">The device name to the monitor to based the selection on.</param>
        IScreenRegion SelectRegion(IScreenRegion current, Vector2 deltaAngle, string deviceName);
    }
}
