namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The TrackingStatus enumeration specifies which eyes are being tracked.
    /// </summary>
    public enum TrackingStatus
    {
        /// <summary>
        /// No eyes are tracked.
        /// </summary>
        NoEyesTracked = 0,

        /// <summary>
        /// Both eyes are tracked.
        /// </summary>
        BothEyesTracked = 1,

        /// <summary>
        /// Only the left eye is tracked.
        /// </summary>
        OnlyLeftEyeTracked = 2,

        /// <summary>
        /// One eye is tracked, probably the left one.
        /// </summary>
        OneEyeTrackedProbablyLeft = 3,

        /// <summary>
        /// One eye is tracked, it is unknown which one.
        /// </summary>
        OneEyeTrackedUnknownWhich = 4,

        /// <summary>
        /// One eye is tracked, probably the right one.
        /// </summary>
        OneEyeTrackedProbablyRight = 5,

        /// <summary>
        /// Only the right eye is tracked.
        /// </summary>
        OnlyRightEyeTracked = 6
    }
}
