namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the mode to use for gaze data.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum GazePointDataMode
    {
        /// <summary>
        /// Unfiltered mode.
        /// </summary>
        Unfiltered = 1,

        /// <summary>
        /// Lightly filtered mode.
        /// </summary>
        LightlyFiltered = 2
    }
}
