namespace Tobii.EyeX.Common
{
    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    ///     Change screen spaces
    /// </summary>
    public interface ISpaceChanger
    {
        /// <summary>
        ///     Converts point in mm to pixels.
        /// </summary>
        /// <param name="pointMm">Point in mm.</param>
        /// <returns>Point in pixels.</returns>
        Vector2 ToPixelUnit(Vector2 pointMm);

        /// <summary>
        ///     Converts point in pixels to mm.
        /// </summary>
        /// <param name="pointPixel">Point in pixels.</param>
        /// <returns>Point in mm.</returns>
        Vector2 ToMmUnit(Vector2 pointPixel);

        /// <summary>
        ///     Converts the size in pixels to mm.
        /// </summary>
        /// <param name="sizePixel">Point in pixels.</param>
        /// <returns>Point in mm.</returns>
        Size ToMm(Size sizePixel);

        /// <summary>
        ///     Converts size in mm to pixels.
        /// </summary>
        /// <param name="sizeMm">Point in mm.</param>
        /// <returns>Point in pixels.</returns>
        Size ToPixel(Size sizeMm);

        /// <summary>
        ///     Converts point in mm to pixels, depending on TMI cofiguration.
        /// </summary>
        /// <param name="pointMm">Point in mm.</param>
        /// <returns>Point in pixels.</returns>
        Vector2 ToPixelSpace(Vector2 pointMm);

        /// <summary>
        ///     Converts rectangle in mm to pixels, depending on TMI cofiguration.
        /// </summary>
        /// <param name="rect">Rectangle in mm.</param>
        /// <returns>Rectangle in pixels.</returns>
        Rectangle ToPixelSpace(Rectangle rect);

        /// <summary>
        ///     Converts point in pixels to mm, depending on TMI cofiguration.
        /// </summary>
        /// <param name="pointPixel">Point in pixels.</param>
        /// <returns>Point in mm.</returns>
        Vector2 ToMmSpace(Vector2 pointPixel);

        /// <summary>
        ///     Converts rectangle in pixels to mm, depending on TMI cofiguration.
        /// </summary>
        /// <param name="rect">Rectangle in pixels.</param>
        /// <returns>Rectangle in mm.</returns>
        Rectangle ToMmSpace(Rectangle rect);
    }
}
