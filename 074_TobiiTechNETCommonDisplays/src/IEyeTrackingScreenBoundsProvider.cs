using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// A <see cref="IEyeTrackingScreenBoundsProvider"/> manages the bounds of the currently tracked screen
    /// and fires an event when it changes.
    /// </summary>
    public interface IEyeTrackingScreenBoundsProvider
    {
        /// <summary>
        /// Returns the bounds of the currently tracked screen, or an empty rectangle if no screen is currently tracked.
        /// The property can be surface almost anywhere, no user interface thread requirement is needed.
        /// </summary>
        Rectangle ScreenBounds { get; }

        /// <summary>
        /// Event fired when the value returned from <see cref="ScreenBounds" /> changes
        /// </summary>
        event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;
    }
}
