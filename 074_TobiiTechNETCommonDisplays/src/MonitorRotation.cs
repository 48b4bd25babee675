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

        /// <summary>
        /// Other names the callers use for the same values; the landscape names are what the
        /// callers fall back to when the rotation cannot be read.
        /// </summary>
        RotateNone = Identity,
        HorizontalMonitorOrientation = Identity,
        Landscape = Identity,
        LandscapeClockwise = Identity,
        Rotate90Degrees = Rotate90,
        Rotate180Degrees = Rotate180,
        Rotate270Degrees = Rotate270,
    }
}
