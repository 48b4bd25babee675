namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Values start at 1, so a default MonitorRotation of 0 matches no named member.
    /// </summary>
    public enum MonitorRotation
    {
        /// <summary>
        /// No rotation
        /// </summary>
        Identity = 1,

        /// <summary>
        /// Rotate 90 degrees counterclockwise to compensate for rotation
        /// </summary>
        Rotate90,

        /// <summary>
        /// Rotate 180 degrees counterclockwise to compensate for rotation
        /// </summary>
        Rotate180,

        /// <summary>
        /// Rotate 270 degrees counterclockwise to compensate for rotation
        /// </summary>
        Rotate270,
    }
}
