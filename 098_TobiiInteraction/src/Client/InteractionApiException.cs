using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Client
{
    /// <summary>
    /// An exception thrown when ResultCode is returned from the Core Engine that indicates a fault.
    /// </summary>
    public class InteractionApiException : Exception
    {
        /// <summary>
        /// Constructs an exception thrown when <see cref="ResultCode"/> is returned from the Core Engine that indicates a fault.
        /// </summary>
        /// <param name="result">The fault result code.</param>
        /// <param name="message">An optional message.</param>
        public InteractionApiException(ResultCode result, string message = null) : base(message ?? "Result = " + result)
        {
            // Keeps the code apart from the message so callers can test the failure without
            // parsing text.
            Result = result;
        }

        /// <summary>
        /// Gets the fault result code returned by the Core Engine.
        /// </summary>
        public ResultCode Result { get; private set; }
    }
}
