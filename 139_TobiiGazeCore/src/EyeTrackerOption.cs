namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The values are passed to native code as int; Timeout maps to option id 0.
    /// </summary>
    public enum EyeTrackerOption : int
    {
        /// <summary>
        /// The timeouts used in the lower level internal protocol.
        /// </summary>
        Timeout = 0x00,
    }
}
