/*
 * Static front for logging. Initialize stores a single ILogger, and each method prefixes the
 * message with [PREDICTION] and a level label before forwarding it. Until Initialize is called, or
 * after it is called with null, every call is silently dropped. Log goes to the Info level and
 * carries no label.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Utilities
{
    using System;
    using System.Globalization;

    public static class Logger
    {
        /// <summary>
        /// Shared by all callers; each Initialize replaces the previous logger rather than adding
        /// another.
        /// </summary>
        private static ILogger _logger;

        public static void Initialize(ILogger logger)
        {
            _logger = logger;
        }

        public static void Critical(string message)
        {
            if (_logger != null)
            {
                _logger.Critical(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] Critical: {0}", message));
            }
        }

        public static void Debug(string message)
        {
            if (_logger != null)
            {
                _logger.Debug(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] Debug: {0}", message));
            }
        }

        public static void Error(string message)
        {
            if (_logger != null)
            {
                _logger.Error(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] Error:{0} ", message));
            }
        }

        public static void Error(Exception exception)
        {
            if (_logger != null)
            {
                // The exception is formatted through its ToString, which includes the type, the
                // message and the stack trace.
                _logger.Error(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] Error: {0}", exception));
            }
        }

        public static void Error(string message, Exception exception)
        {
            if (_logger != null)
            {
                // The exception text comes first and the message second, and everything goes to
                // the one-argument Error, so the exception object itself is not passed on.
                _logger.Error(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] ERROR: '{0}', Message '{1}'", exception, message));
            }
        }

        public static void Info(string message)
        {
            if (_logger != null)
            {
                _logger.Info(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] Info: {0}", message));
            }
        }

        public static void Log(string message)
        {
            if (_logger != null)
            {
                // Same target level as Info, but the prefix is just "[PREDICTION]:" with no level
                // word.
                _logger.Info(string.Format(CultureInfo.InvariantCulture, "[PREDICTION]: {0}", message));
            }
        }

        public static void Warning(string message)
        {
            if (_logger != null)
            {
                _logger.Warning(string.Format(CultureInfo.InvariantCulture, "[PREDICTION] Warning: {0}", message));
            }
        }
    }
}
