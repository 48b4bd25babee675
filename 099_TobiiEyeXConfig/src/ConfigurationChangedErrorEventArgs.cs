/*
 * Event data for ConfigurationChangedError, carrying one error code that is fixed at construction
 * and only read afterwards.
 */
using System;

namespace Tobii.EyeX.Config
{
    public sealed class ConfigurationChangedErrorEventArgs : EventArgs
    {
        public ConfigurationChangedErrorEventArgs(ConfigurationChangedErrorCode errorCode)
        {
            this.ErrorCode = errorCode;
        }

        public ConfigurationChangedErrorCode ErrorCode { get; private set; }
    }
}
