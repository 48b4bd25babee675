/*
 * Adapts a LogFunction to the tobii_custom_log_t struct, whose log_func points at LogCallback.
 * That callback converts the tobii log level with ToLogLevel and forwards it along with the text.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.StreamEngine;
using static Tobii.StreamEngine.Interop;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{ 
    internal class CustomLog
    {
        private readonly LogFunction _logFunction;

        internal tobii_custom_log_t LogFunction { get; private set; }

        public CustomLog(LogFunction logFunction)
        {
            _logFunction = logFunction;
            LogFunction = new tobii_custom_log_t
            {
                log_func = LogCallback
            };
        }
        private void LogCallback(IntPtr log_context, tobii_log_level_t level, string text)
        {
            // A null LogFunction drops every message without error.
            _logFunction?.Invoke(level.ToLogLevel(), text);
        }
    }
}
