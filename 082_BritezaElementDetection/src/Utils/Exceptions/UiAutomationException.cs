using System;

namespace Briteza.ElementDetection.Utils.Exceptions
{
    /// <inheritdoc />
    /// <summary>
    /// Represents a wrapper around a native UIA exception, with a better readable enum exposure, than the Win32 error codes.
    /// </summary>
    public class UiAutomationException : Exception
    {
        /// <inheritdoc />
        public UiAutomationException(ErrorCode errorCode) : this(errorCode, null, null)
        {
        }

        /// <inheritdoc />
        public UiAutomationException(ErrorCode errorCode, string message) : this(errorCode, message, null)
        {
        }

        /// <inheritdoc />
        public UiAutomationException(ErrorCode errorCode, Exception innerException) : this(errorCode, null, innerException)
        {
        }

        /// <inheritdoc />
        public UiAutomationException(ErrorCode errorCode, string message, Exception innerException) : base(message, innerException)
        {
            // The error code is kept apart from the message so callers can branch on it; the
            // message may be null.
            ErrorCode = errorCode;
        }


        /// <summary>
        /// The error code for this exception.
        /// </summary>
        public ErrorCode ErrorCode { get; }
    }
}
