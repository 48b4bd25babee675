/*
 * Thrown when no driver interface can be found, wrapping the lookup's error under a fixed message.
 */
using System;

namespace Tobii.EyeX.Interaction.PtpDriverClient.Exceptions
{
    public class PtpDriverNotAvailableException : Exception
    {
        public PtpDriverNotAvailableException(Exception ex) : base("Could not locate PTP driver in device interface list", ex)
        {
        }
    }
}
