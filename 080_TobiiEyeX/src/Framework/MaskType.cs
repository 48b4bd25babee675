namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the type of mask.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum MaskType
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default = 1
    }
}
