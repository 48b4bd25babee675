using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// Supplies the bounds of the tracked screen; listeners must reread ScreenBounds after
    /// TrackedScreenBoundsChanged.
    /// </summary>
    public interface IEyeTrackingScreenBoundsProvider
    {
        /// <summary>
        /// The bounding rectangle of the screen.
        /// </summary>
        /// <remarks>
        /// A Rectangle holding the left, top, right and bottom coordinates.
        /// </remarks>
        Rectangle ScreenBounds { get; }

        /// <summary>
        /// Raised when the tracked screen has changed, so that the provided <see cref="ScreenBounds"/> is no longer valid.
        /// </summary>
        event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;
    }
}
