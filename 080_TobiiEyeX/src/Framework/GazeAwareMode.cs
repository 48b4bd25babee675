namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the mode to use for aware behavior.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum GazeAwareMode
    {
        /// <summary>
        /// Normal aware mode.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Delayed aware mode.
        /// </summary>
        Delayed = 2
    }
}
