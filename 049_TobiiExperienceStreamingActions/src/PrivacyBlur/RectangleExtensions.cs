namespace Tobii.Experience.Streaming.Actions.PrivacyBlur
{
using System.Drawing;
using MathRectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

    /// <summary>
    /// Extension methods related to the <see cref="Rectangle"/> class.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// Converts a <see cref="Tobii.Tech.NETCommon.Mathematics.Rectangle" /> (custom in-house type with float values)
        /// into a <see cref="System.Drawing.Rectangle"/> (native type with int values)
        /// </summary>
        /// <param name="rectangle">The rectangle</param>
        public static System.Drawing.Rectangle ToSystemDrawingRectangle(this MathRectangle rectangle)
        {
            // The casts truncate toward zero, so fractional values are lost. For example, X 10.7
            // becomes 10 and X -0.5 becomes 0.
            return new System.Drawing.Rectangle(
                (int) rectangle.X,
                (int) rectangle.Y,
                (int) rectangle.Width,
                (int) rectangle.Height);
        }
    }
}
