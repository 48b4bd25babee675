namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A 2-dimensional vector with with floating point precision.
    /// </summary>
    public struct Vec2
    {
        /// <summary>
        /// The x-value of this 2-dimensional vector.
        /// </summary>
        public double X;

        /// <summary>
        /// The y-value of this 2-dimensional vector.
        /// </summary>
        public double Y;
    }
}
