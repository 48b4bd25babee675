namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the mode to use for fixation data.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum FixationDataMode
    {
        /// <summary>
        /// Sensitive data mode.
        /// </summary>
        Sensitive = 1,

        /// <summary>
        /// Slow mode.
        /// </summary>
        Slow = 2
    }
}
