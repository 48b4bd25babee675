/*
 * Exception that keeps the invalid interaction event in its Event property, with an optional
 * message and inner exception, so a catch site can see which event failed.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Exception thrown when an event (<see cref="IInteractionEvent"/>) is invalid.
    /// </summary>
    public class InvalidEventException : Exception
    {
        public InvalidEventException(IInteractionEvent @event, string message, Exception exception = null)
            : base(message, exception)
        {
            Event = @event;
        }

        /// <summary>
        /// Chains to the main constructor with a fixed default message.
        /// </summary>
        public InvalidEventException(IInteractionEvent @event, Exception exception = null)
            : this(@event, "The event is invalid", exception)
        {
        }

        public IInteractionEvent Event
        {
            get;
            private set;
        }
    }
}
