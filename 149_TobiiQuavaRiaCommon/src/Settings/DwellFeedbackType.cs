namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// This enum defines the feedback type that is used as the dwell time is building up.
    /// </summary>
    public enum DwellFeedbackType
    {
        /// <summary>
        /// These are drawn while the dwell time builds up.
        /// </summary>
        ShrinkingDot,
        Clock,
        Invisible
    }
}
