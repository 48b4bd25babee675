/*
 * Thrown when the driver handle cannot be opened or is opened twice; the inner exception carries
 * the Win32 error.
 */
using System;

namespace Tobii.EyeX.Interaction.PtpDriverClient.Exceptions
{
    public class PtpDriverHandleException : Exception
    {
        public PtpDriverHandleException(string message) : base(message)
        {
        }

        public PtpDriverHandleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
