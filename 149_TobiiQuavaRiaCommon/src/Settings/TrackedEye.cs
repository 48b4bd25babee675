namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// This enum lets you choose which eye to track.
    /// </summary>
    public enum TrackedEye
    {
        /// <summary>
        /// Track both eyes.
        /// </summary>
        Both,

        /// <summary>
        /// Track right eye only
        /// </summary>
        Right,

        /// <summary>
        /// Track left eye only
        /// </summary>
        Left,
    }
}
