namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The LogLevel enumeration specifies how much logging output is written.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Logging is turned off.
        /// </summary>
        Off = 0,

        /// <summary>
        /// Debug messages and above are logged.
        /// </summary>
        Debug = 1,

        /// <summary>
        /// Informational messages and above are logged.
        /// </summary>
        Info = 2,

        /// <summary>
        /// Warnings and errors are logged.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Only errors are logged.
        /// </summary>
        Error = 4
    }
}
