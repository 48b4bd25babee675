/*
 * Event data for native configuration log messages, pairing a log type with its text, both set
 * once in the constructor.
 */
using System;

namespace Tobii.EyeX.Config
{
    public class ConfigurationLogEventArgs : EventArgs
    {
        public ConfigurationLogEventArgs(LogType type, string message)
        {
            this.LogType = type;
            this.Message = message;
        }

        public LogType LogType { get; private set; }
        public string Message { get; private set; }
    }
}
