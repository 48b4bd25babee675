/*
 * An exception that carries the PropertyPath of a state that could not be found.
 */
using System;

namespace Tobii.EyeX.Framework.States.Helpers
{
    public class StateNotFoundException : Exception
    {
        public StateNotFoundException(PropertyPath propertyPath, string message, Exception exception = null)
            : base(message, exception)
        {
            PropertyPath = propertyPath;
        }

        /// <summary>
        /// The default message quotes the path text.
        /// </summary>
        public StateNotFoundException(PropertyPath propertyPath, Exception exception = null)
            : this(propertyPath, $"State not found: \"{propertyPath.Path}\"", exception)
        {
        }

        public PropertyPath PropertyPath { get; }
    }
}
