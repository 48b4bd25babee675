/*
 * Exception that pairs the usual message and inner exception with a ConfigurationStatus, so
 * callers can branch on the status instead of parsing text.
 */
using System;
using System.Runtime.Serialization;
using Tobii.Tech.NETCommon.TrackingDevice.Config.Internal;
using Tobii.Tech.NETCommon.TrackingDevice.Config.Internal.DataTypes;

namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{
    public class TobiiConfigurationException : Exception
    {
        public TobiiConfigurationException(ConfigurationStatus result)
        {
            ConfigurationStatus = result;
        }

        public TobiiConfigurationException(ConfigurationStatus result, string message)
            : base(message)
        {
            ConfigurationStatus = result;
        }

        public TobiiConfigurationException(ConfigurationStatus result, string message, Exception inner)
            : base(message, inner)
        {
            ConfigurationStatus = result;
        }

        protected TobiiConfigurationException(ConfigurationStatus result,
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            ConfigurationStatus = result;
        }

        /// <summary>
        /// Takes the internal status type and converts it through Conversions; the message stays
        /// the default Exception message.
        /// </summary>
        internal TobiiConfigurationException(TetConfigStatus status)
        {
            ConfigurationStatus = Conversions.TetConfigStatusToConfigurationStatus(status);
        }

        public ConfigurationStatus ConfigurationStatus { get; private set; }

        /// <summary>
        /// Replaces the default Exception text, so the type name, stack trace and inner exception
        /// are left out; status S with message M gives "(S)  M", with two spaces.
        /// </summary>
        public override string ToString()
        {
            return $"({ConfigurationStatus})  {Message}";
        }
    }
}
