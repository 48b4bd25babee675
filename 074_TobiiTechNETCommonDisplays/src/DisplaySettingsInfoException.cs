using System;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Exception thrown when something fails in the Display Settings Info
    /// </summary>
    public class DisplaySettingsInfoException : Exception
    {
        /// <summary>
        /// Get or set the Error code for the error
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DisplaySettingsInfoException() {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The exceptions message</param>
        /// <param name="error">The error code of the exception</param>
        public DisplaySettingsInfoException( string message, int error = DisplaySettingsInfo.NoError ) : base(message)
        {
            // ErrorCode holds the Win32 result from the failing display config call; NoError means
            // no code was supplied.
            ErrorCode = error;
        }
    }
}
