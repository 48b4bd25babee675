using System;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Support class for SerializationHelper
    /// </summary>
    public class SerializingEventArgs : EventArgs
    {
        internal SerializingEventArgs(string typeString)
        {
            TypeString = typeString;
        }

        /// <summary>
        /// Gets or sets the type of the deserialized object.
        /// This allows the subscriber to change it in order to
        /// deserialize an entirely different object or if it
        /// references a type that is not found in the current
        /// appdomain.
        /// </summary>
        /// <value>The fully qualified name of the type.</value>
        public string TypeString { get; set; }
    }
}
