using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Server.Common
{

    /// <summary>
    /// The ISpaceChanger interface lets you convert points and sizes between the pixel based screen space
    /// and the "world" space (in millimeters).
    /// All x and y values are defined as positions where (0, 0) is the center of the display, positive x is towards
    /// right and positive y is towards the top.
    /// </summary>
    public abstract class SpaceChangerBase : ISpaceChanger
    {
        protected abstract Rectangle GetScreenBounds();
        protected abstract Size GetDisplaySize();


        /// <summary>
        /// Converts a delta vector from a vector in millimeters to the vector in pixels
        /// Key notes:
        ///  - Doesn't take the top-left translation into account
        ///  - Can be used to convert conversion factors
        ///  - For a single point use ToPixelSpace  
        /// </summary>
        /// <param name="pointMm">the vector in mm units</param>
        /// <returns>the vector in pixel units</returns>
        public Vector2 ToPixelUnit(Vector2 pointMm)
        {
            // The Y sign flips because pixel Y grows downwards while mm Y grows upwards.
            Rectangle screenBounds = GetScreenBounds(); // In pixels
            Size displaySize = GetDisplaySize(); // In mm

            return new Vector2(
                pointMm.X * screenBounds.Width / displaySize.Width, // Division last to keep precision
                -pointMm.Y * screenBounds.Height / displaySize.Height);
        }

        /// <summary>
        /// Converts a delta vector from a vector in pixels to a vector in millimeters
        /// Key notes:
        ///  - Doesn't take the top-left translation into account
        ///  - Can be used to convert conversion factors
        ///  - For a single point use ToMmSpace
        /// </summary>
        /// <param name="pointPixel">the vector in pixel units</param>
        /// <returns>the vector in mm units</returns>
        public Vector2 ToMmUnit(Vector2 pointPixel)
        {
            Rectangle screenBounds = GetScreenBounds(); // In pixels
            Size displaySize = GetDisplaySize(); // In mm

            return new Vector2(
                pointPixel.X * displaySize.Width / screenBounds.Width,
                -pointPixel.Y * displaySize.Height / screenBounds.Height);
        }

        public Size ToMm(Size sizePixel)
        {
            Rectangle screenBounds = GetScreenBounds(); 
            Size displaySize = GetDisplaySize();

            // These factors use integer or double division depending on the Size and Rectangle
            // member types.
            double xFactor = displaySize.Width / screenBounds.Width;
            double yFactor = displaySize.Height / screenBounds.Height;

            return new Size(
                sizePixel.Width * xFactor,
                sizePixel.Height * yFactor);

        }

        public Size ToPixel(Size sizeMm)
        {
            Rectangle screenBounds = GetScreenBounds(); 
            Size displaySize = GetDisplaySize();

            double xFactor = screenBounds.Width / displaySize.Width;
            double yFactor = screenBounds.Height / displaySize.Height;

            return new Size(
                sizeMm.Width * xFactor,
                sizeMm.Height * yFactor);
        }

        /// <summary>
        /// Converts a point in mm units to a point in pixels.
        /// The pixel space point is positioned accordingly (top left corner being [0, 0]).
        /// </summary>
        /// <param name="pointMm">the point in mm units</param>
        /// <returns>the point in pixel units</returns>
        public Vector2 ToPixelSpace(Vector2 pointMm)
        {
            Rectangle screenBounds = GetScreenBounds(); 
            Size displaySize = GetDisplaySize();

            // Shifts the centre origin to the left edge, scales, then adds the screen offset; e.g.
            // x = 0 mm on a 480 mm, 1920 px screen at Left 0 gives 960 px.
            return new Vector2(
                (pointMm.X + displaySize.Width / 2d) / displaySize.Width * screenBounds.Width + screenBounds.Left,
                (1d - (pointMm.Y + displaySize.Height / 2d) / displaySize.Height) * screenBounds.Height + screenBounds.Top);
        }

        /// <summary>
        /// Converts a rectangle in mm units to a rectangle in pixels.
        /// </summary>
        /// <param name="rect">the rectangle in mm units</param>
        /// <returns>the rectangle in pixel units</returns>
        public Rectangle ToPixelSpace(Rectangle rect)
        {
            return new Rectangle(
                ToPixelSpace(rect.BottomLeft),
                ToPixelSpace(rect.TopRight));
        }

        /// <summary>
        /// Converts a point in pixel unit to a point in mm.
        /// </summary>
        /// <param name="pointPixel">the point in pixel units</param>
        /// <returns>the point in mm units</returns>
        public Vector2 ToMmSpace(Vector2 pointPixel)
        {
            Rectangle screenBounds = GetScreenBounds(); 
            Size displaySize = GetDisplaySize();

            // Exact inverse of the point-based ToPixelSpace, with the same screen offset and Y
            // flip.
            return new Vector2(
                (pointPixel.X - screenBounds.Left) / screenBounds.Width * displaySize.Width - displaySize.Width / 2d,
                (1d - (pointPixel.Y - screenBounds.Top) / screenBounds.Height) * displaySize.Height - displaySize.Height / 2d);
        }

        /// <summary>
        /// Converts a rectangle in pixel unit to a rectangle in mm.
        /// </summary>
        /// <param name="rect">the rectangle in pixel units</param>
        /// <returns>the rectangle in mm units</returns>
        public Rectangle ToMmSpace(Rectangle rect)
        {
            return new Rectangle(
                ToMmSpace(rect.BottomLeft),
                ToMmSpace(rect.TopRight));
        }

    }
}
