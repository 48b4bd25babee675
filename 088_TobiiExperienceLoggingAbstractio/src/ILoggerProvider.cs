/*
 * Hands out loggers by type or by name, and switches the logging level.
 */
using System;

namespace Tobii.Experience.Logging.Abstractions
{
    public interface ILoggerProvider
    {
        ILogger GetLogger(Type type);

        ILogger GetLogger(string name);

        void SetLoggingLevelDebug();

        void SetLoggingLevelInfo();
    }
}
