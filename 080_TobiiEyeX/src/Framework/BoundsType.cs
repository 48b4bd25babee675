namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the type of bounds.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum BoundsType
    {
        /// <summary>
        /// No bounds.
        /// </summary>
        None = 1,

        /// <summary>
        /// Rectangular bounds.
        /// </summary>
        Rectangular = 2
    }
}
