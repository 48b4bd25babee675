/*
 * Event data that carries a single ConfigurationChangedErrorCode, fixed at construction and
 * read-only to callers afterwards.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{
    public sealed class ConfigurationChangedErrorEventArgs : EventArgs
    {
        public ConfigurationChangedErrorEventArgs(ConfigurationChangedErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public ConfigurationChangedErrorCode ErrorCode { get; private set; }
    }
}
