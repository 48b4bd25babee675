using System;
using System.Runtime.Serialization;

namespace Tobii.Configuration.Common.DisplayUtils
{
    /// <remarks>
    /// Does not need implementation since we're a user application and no one else is going to use our objects.
    /// See http://msdn.microsoft.com/en-us/library/ms229064.aspx#GeneralGuidelines
    /// </remarks>
    [Serializable]
    public class ConfigurationException : Exception
    {
        /// <summary>
        /// Standard exception constructors. The protected one lets the type deserialize under
        /// [Serializable].
        /// </summary>
        public ConfigurationException()
        {
        }
        public ConfigurationException(String message) : base(message)
        {
        }

        public ConfigurationException(String message, Exception inner) : base(message, inner)
        {
        }

        protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
    
}
