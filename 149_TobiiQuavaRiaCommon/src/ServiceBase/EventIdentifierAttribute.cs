using System;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Attribute for marking up callback contract methods that represent events.
    /// </summary>
    public sealed class EventIdentifierAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identifier"></param>
        public EventIdentifierAttribute(object identifier)
        {
            // Any object is accepted, and the subscription service compares it with Equals against
            // the event id, so its type must match the id type (for example the enum value).
            Identifier = identifier;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Object Identifier { get; private set; }
    }
}
