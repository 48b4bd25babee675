namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Describes the log level.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum LogLevel
    {
        /// <summary>
        /// Debug log level.
        /// </summary>
        Debug = 1,

        /// <summary>
        /// Info log level.
        /// </summary>
        Info = 2,

        /// <summary>
        /// Warning log level.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Error log level.
        /// </summary>
        Error = 4,
    }
}
