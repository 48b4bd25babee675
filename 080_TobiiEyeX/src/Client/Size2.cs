namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A 2-dimensional size with floating point precision.
    /// </summary>
    public struct Size2
    {
        /// <summary>
        /// The width of this 2-dimensional size instance.
        /// </summary>
        public double Width;

        /// <summary>
        /// The height of this 2-dimensional size instance.
        /// </summary>
        public double Height;
    }
}
