using System;
using Tobii.StreamEngine;

namespace Briteza.EyeTracking.Core.Utils.Exceptions.Storage
{
    /// <summary>
    /// A failed eye-tracker operation; Error holds the stream engine's error code when it came from one.
    /// </summary>
    public class EyeTrackingException : Exception
    {
        public EyeTrackingException(string message)
            : base(message)
        {
        }

        public EyeTrackingException(tobii_error_t error)
            : base($"The eye tracker reported {error}.")
        {
            Error = error;
        }

        public tobii_error_t? Error { get; }
    }
}
