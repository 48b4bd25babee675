/*
 * Thrown when exclusive access to the driver cannot be obtained in time.
 */
using System;

namespace Tobii.EyeX.Interaction.PtpDriverClient.Exceptions
{
    public class PtpCommunicatorExclusiveAccessException : Exception
    {
        public PtpCommunicatorExclusiveAccessException(string message) : base(message)
        {
        }
    }
}
