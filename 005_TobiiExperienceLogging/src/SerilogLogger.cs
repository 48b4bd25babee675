/*
 * Adapts the project's ILogger onto Serilog's process-wide logger and adds a factory whose
 * level-switch methods do nothing. The static constructor builds Serilog.Log.Logger once, and
 * every adapter shares that single logger. Constructor arguments and logWrapperType are ignored.
 */
using System;
using Serilog;
using Tobii.Experience.Logging.Abstractions;
using ILogger = Tobii.Experience.Logging.Abstractions.ILogger;

namespace Tobii.Experience.Logging
{
    public class SerilogLogger : ILogger
    {
        private readonly Serilog.ILogger _serilogLogger;

        static SerilogLogger()
        {
            // Starts from a Debug minimum, then applies overrides read from app settings;
            // assigning the global logger replaces any logger set earlier.
            Serilog.Log.Logger = new LoggerConfiguration()
                                 .MinimumLevel.Debug()
                                 .ReadFrom.AppSettings()
                                 .CreateLogger();
        }

        public SerilogLogger(Type type)
        {
            _serilogLogger = Serilog.Log.Logger;
        }

        public SerilogLogger(string type)
        {
            _serilogLogger = Serilog.Log.Logger;
        }

        /// <inheritdoc />
        public void LogDebug(string message, Exception? e = null, Type? logWrapperType = null)
        {
            // The message is passed as a Serilog message template, so braces inside it are parsed
            // as property placeholders.
            _serilogLogger.Debug(e, message);
        }

        /// <inheritdoc />
        public void LogError(string message, Exception? e = null, Type? logWrapperType = null)
        {
            if (e == null)
            {
                _serilogLogger.Error(message);
            }
            else
            {
                // With an exception, an Error line showing the exception text is followed by a
                // Fatal event that carries the full exception.
                _serilogLogger.Error(message + " (" + e.Message + ")");
                _serilogLogger.Fatal(e, message);
            }
        }

        /// <inheritdoc />
        public void LogInfo(string message, Exception? e = null, Type? logWrapperType = null)
        {
            if (e == null)
            {
                _serilogLogger.Information(message);
            }
            else
            {
                _serilogLogger.Information(message + " (" + e.Message + ")");
                _serilogLogger.Debug(e, message);
            }
        }

        /// <inheritdoc />
        public void LogWarning(string message, Exception? e = null, Type? logWrapperType = null)
        {
            if (e == null)
            {
                _serilogLogger.Warning(message);
            }
            else
            {
                _serilogLogger.Warning(message + " (" + e.Message + ")");
                _serilogLogger.Debug(e, message);
            }
        }
    }

    public class SerilogLoggerFactory : ILoggerProvider
    {
        public ILogger GetLogger(Type type)
        {
            return new SerilogLogger(type);
        }

        public ILogger GetLogger(string name)
        {
            return new SerilogLogger(name);
        }

        /// <summary>
        /// Does nothing here, because the minimum level is fixed when the static constructor runs.
        /// </summary>
        public void SetLoggingLevelDebug()
        {
        }

        public void SetLoggingLevelInfo()
        {
        }
    }
}
