namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Renderable bitmap interface.
    /// </summary>
    public interface IBitmap
    {
        /// <summary>
        /// Horizontal pixel count.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Vertical pixel count.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Get the pixel color for the specified x, y coordinate.
        /// </summary>
        /// <param name="x">Pixel Horizontal index.</param>
        /// <param name="y">Pixel Vertical index.</param>
        /// <returns>Pixel of the bitmap.</returns>
        Color GetPixel(int x, int y);
    }
}
