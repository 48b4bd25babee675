/*
 * Carries a ConfigurationStatus with the exception so that callers such as
 * ConfigurationProvider.ValidateUserProfile can recover the status code; the internal constructor
 * converts a native status through Conversions.
 */
using System;
using System.Runtime.Serialization;
using Tobii.EyeX.Config.Internal;
using static Tobii.EyeX.Config.Internal.DataTypes;

namespace Tobii.EyeX.Config
{
    public class TobiiConfigurationException : Exception
    {
        public TobiiConfigurationException(ConfigurationStatus result)
        {
            this.ConfigurationStatus = result;
        }

        public TobiiConfigurationException(ConfigurationStatus result, string message)
            : base(message)
        {
            this.ConfigurationStatus = result;
        }

        public TobiiConfigurationException(ConfigurationStatus result, string message, Exception inner)
            : base(message, inner)
        {
            this.ConfigurationStatus = result;
        }

        /// <summary>
        /// The status comes from the caller, not from info, so it is not restored from serialized
        /// data.
        /// </summary>
        protected TobiiConfigurationException(ConfigurationStatus result, SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            this.ConfigurationStatus = result;
        }

        internal TobiiConfigurationException(TetConfigStatus status)
        {
            this.ConfigurationStatus = Conversions.TetConfigStatusToConfigurationStatus(status);
        }

        public ConfigurationStatus ConfigurationStatus { get; private set; }

        public override string ToString()
        {
            // Formats as the status in parentheses, two spaces, then Message; with the status-only
            // constructors Message is the default text that Exception supplies.
            return $"({ConfigurationStatus})  {Message}";
        }
    }
}
