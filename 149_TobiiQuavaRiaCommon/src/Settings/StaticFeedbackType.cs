namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// This enum defines the static feedback type shown at or close to the location that the user is looking at. The
    /// static feedback type is shown when there no feedback from other sources, such as dwell time feedback.
    /// </summary>
    public enum StaticFeedbackType
    {
        /// <summary>
        /// Invisible turns the static gaze marker off.
        /// </summary>
        PulsatingDot,
        Invisible
    }
}
