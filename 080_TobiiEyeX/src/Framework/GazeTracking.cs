namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the state of gaze tracking.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum GazeTracking
    {
        /// <summary>
        /// The gaze is being tracked.
        /// </summary>
        GazeTracked = 1,

        /// <summary>
        /// The gaze is not being tracked.
        /// </summary>
        GazeNotTracked = 2
    }
}
