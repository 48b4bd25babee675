using System;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// One log level of the caller, handed to the process helpers.
    /// </summary>
    public delegate void LogDelegate(string message);

    /// <summary>
    /// An ILogger that writes through log delegates; debug and warning go to the info delegate
    /// unless a debug delegate is given.
    /// </summary>
    internal sealed class LogDelegateLogger : ILogger
    {
        private readonly LogDelegate _logInfo;
        private readonly LogDelegate _logError;
        private readonly LogDelegate _logDebug;

        public LogDelegateLogger(LogDelegate logInfo, LogDelegate logError, LogDelegate logDebug)
        {
            _logInfo = logInfo;
            _logError = logError;
            _logDebug = logDebug;
        }

        public void LogDebug(string message, Exception e = null, Type logWrapperType = null) => _logDebug?.Invoke(WithException(message, e));

        public void LogInfo(string message, Exception e = null, Type logWrapperType = null) => _logInfo?.Invoke(WithException(message, e));

        public void LogWarning(string message, Exception e = null, Type logWrapperType = null) => _logInfo?.Invoke(WithException(message, e));

        public void LogError(string message, Exception e = null, Type logWrapperType = null) => _logError?.Invoke(WithException(message, e));

        private static string WithException(string message, Exception e) => e == null ? message : $"{message} {e}";
    }
}
