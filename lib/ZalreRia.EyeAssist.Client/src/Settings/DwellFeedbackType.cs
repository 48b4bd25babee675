namespace ZalreRia.EyeAssist.Client.Settings
{
    /// <summary>
    /// What is shown while a dwell activation runs.
    /// </summary>
    public enum DwellFeedbackType
    {
        Invisible,
        ShrinkingCircle,
        ClockFace
    }
}
