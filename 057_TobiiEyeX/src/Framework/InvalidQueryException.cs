/*
 * Exception that keeps the rejected query in its Query property, with an optional message and
 * inner exception for the catch site to inspect.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Exception thrown when a query (<see cref="IQuery"/>) is invalid.
    /// </summary>
    public class InvalidQueryException : Exception
    {
        public InvalidQueryException(IQuery query, string message, Exception exception = null)
            : base(message, exception)
        {
            Query = query;
        }

        /// <summary>
        /// Chains to the main constructor with a fixed default message.
        /// </summary>
        public InvalidQueryException(IQuery query, Exception exception = null)
            : this(query, "The query is invalid", exception)
        {
        }

        public IQuery Query
        {
            get;
            private set;
        }
    }
}
