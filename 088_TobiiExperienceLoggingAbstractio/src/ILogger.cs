/*
 * Declares four level methods. Each takes a message, an optional exception and an optional wrapper
 * type, and LoggingService always fills in the wrapper type before calling them.
 */
using System;

namespace Tobii.Experience.Logging.Abstractions
{
    public interface ILogger
    {
        void LogDebug(string message, Exception e = null, Type logWrapperType = null);

        void LogInfo(string message, Exception e = null, Type logWrapperType = null);

        void LogWarning(string message, Exception e = null, Type logWrapperType = null);

        void LogError(string message, Exception e = null, Type logWrapperType = null);
    }
}
