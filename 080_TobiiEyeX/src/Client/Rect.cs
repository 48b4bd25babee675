namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A floating point precision rectangle with position and size.
    /// </summary>
    public struct Rect
    {
        /// <summary>
        /// The x-coordinate of the rectangle's upper-left corner.
        /// </summary>
        public double X;

        /// <summary>
        /// The y-coordinate of the rectangle's upper-left corner.
        /// </summary>
        public double Y;

        /// <summary>
        /// The width of the rectangle.
        /// </summary>
        public double Width;

        /// <summary>
        /// The height of the rectangle.
        /// </summary>
        public double Height;
    }
}
