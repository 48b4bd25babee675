using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// Converts between millimeters and pixels. Unit methods convert magnitudes, while Space
    /// methods map positions into the virtual pixel or millimeter space.
    /// </summary>
    public interface ISpaceChanger
    {
        /// <summary>
        /// Converts vector expressed in millimeters to vector in pixel units
        /// </summary>
        /// <param name="pointMm">vector in millimeters unit</param>
        /// <returns>vector in pixel units</returns>
        Vector2 ToPixelUnit(Vector2 pointMm);
        
        /// <summary>
        /// Converts vector expressed in pixel units to vector in millimeters
        /// </summary>
        /// <param name="pointPixel">vector in pixel units</param>
        /// <returns>vector in millimeters</returns>
        Vector2 ToMmUnit(Vector2 pointPixel);

        /// <summary>
        /// Converts value expresssed in pixel units to millimeters
        /// </summary>
        /// <param name="sizePixel">value in pixel units</param>
        /// <returns>value in millimeters</returns>
        Size ToMm(Size sizePixel);
        
        /// <summary>
        /// Converts value expressed in millimeters to pixel units
        /// </summary>
        /// <param name="sizeMm">value in millimeters</param>
        /// <returns>value in pixel units</returns>
        Size ToPixel(Size sizeMm);

        /// <summary>
        /// Converts vector into virtual pixel space
        /// </summary>
        /// <param name="pointMm">vector to convert</param>
        /// <returns>vector in pixel space</returns>
        Vector2 ToPixelSpace(Vector2 pointMm);

        /// <summary>
        /// Converts rectangle into virtual pixel space
        /// </summary>
        /// <param name="rect">rectangle to convert</param>
        /// <returns>rectangle in pixel space</returns>
        Rectangle ToPixelSpace(Rectangle rect);

        /// <summary>
        /// Converts vector into virtual millimeter space
        /// </summary>
        /// <param name="pointPixel">vector to convert</param>
        /// <returns>vector in millimeters</returns>
        Vector2 ToMmSpace(Vector2 pointPixel);

        /// <summary>
        /// Converts rectangle to millimeters
        /// </summary>
        /// <param name="rect">rectangle to convert</param>
        /// <returns>rectangle in millimeters</returns>
        Rectangle ToMmSpace(Rectangle rect);
    }
}
