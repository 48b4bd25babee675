using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// Reads and writes the cursor position in virtual desktop pixels.
    /// </summary>
    public interface ICursorPositionAccessor
    {
        /// <summary>
        ///     Gets the current cursor position.
        /// </summary>
        /// <returns>
        ///     The cursor position or null if the cursor position could not be found.
        /// </returns>
        Vector2? GetCursorPosition();

        /// <summary>
        ///     Sets the cursor position (without losing mouse focus).
        /// </summary>
        /// <param name="virtualDesktopPositionPixels">The new pointer position.</param>
        void SetCursorPosition(Vector2 virtualDesktopPositionPixels);

        /// <summary>
        /// Normalize the specified point so that it is relative to the virtual desktop.
        /// </summary>
        /// <param name="virtualDesktopPositionPixels">Position.</param>
        Vector2 NormalizeToVirtualDesktop(Vector2 virtualDesktopPositionPixels);
    }
}
