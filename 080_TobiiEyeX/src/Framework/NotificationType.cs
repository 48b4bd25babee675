namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes notification types.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum NotificationType
    {
        /// <summary>
        /// A state is changed.
        /// </summary>
        StateChanged = 1,

        /// <summary>
        /// Carries the device and configuration status described by the diagnostics enums.
        /// </summary>
        DiagnosticsData = 2
    };
}
