using System;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// A client connection which has been closed by peer.
    /// </summary>
    public class InvalidClientConnectionException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception.
        /// </summary>
        public InvalidClientConnectionException() : base() {}
    }
}
