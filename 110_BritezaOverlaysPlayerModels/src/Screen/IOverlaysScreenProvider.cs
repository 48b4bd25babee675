using Briteza.Overlays.Core.Models.Types;

namespace Briteza.Overlays.Player.Models.Screen
{
    /// <summary>
    /// Converts relative 0 to 1 coordinates into screen units. The Diu variants follow screen
    /// scaling and the Pixel variants do not, so drawing and hit testing must use the same kind.
    /// For example, relative 0.5, 0.5 on a 1920 by 1080 pixel screen gives pixel position 960, 540.
    /// </summary>
    public interface IOverlaysScreenProvider
    {
        /// <summary>
        /// Gets a point using relative positioning with the ability to scale with screen changes.
        /// </summary>
        /// <param name="relativePosition">Values between 0 and 1 to represent position on each axis (top-left is 0, 0).</param>
        /// <returns>Position on the screen.</returns>
        Point GetDiuPosition(Point relativePosition);

        /// <summary>
        /// Gets a point using relative positioning without the ability to scale with screen changes.
        /// </summary>
        /// <param name="relativePosition">Values between 0 and 1 to represent position on each axis (top-left is 0, 0).</param>
        /// <returns>Position on the screen.</returns>
        Point GetPixelPosition(Point relativePosition);

        /// <summary>
        /// Gets a size using relative positioning with the ability to scale with screen changes.
        /// </summary>
        /// <param name="relativeSize">Width and height between 0 and 1.</param>
        /// <returns>Size on the screen.</returns>
        Size GetDiuSize(Size relativeSize);

        /// <summary>
        /// Gets a size using relative positioning without the ability to scale with screen changes.
        /// </summary>
        /// <param name="relativeSize">Width and height between 0 and 1 relative to screen size.</param>
        /// <returns>Size on the screen.</returns>
        Size GetPixelSize(Size relativeSize);

        /// <summary>
        /// Gets pixel size of screen.
        /// </summary>
        Size ScreenSize { get; }
    }
}
