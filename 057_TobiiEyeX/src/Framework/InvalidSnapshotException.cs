using System;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Exception thrown when a snapshot (<see cref="ISnapshot"/>) is invalid.
    /// </summary>
    public class InvalidSnapshotException : Exception
    {
        /// <summary>
        /// Carries only a message; the next overload also wraps an inner cause.
        /// </summary>
        public InvalidSnapshotException(string message) : base(message) {}
        public InvalidSnapshotException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
