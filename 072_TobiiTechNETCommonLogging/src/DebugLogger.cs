using System;
using System.Diagnostics;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Logger that writes messages to the debug output (only in debug builds).
    /// </summary>
    /// <example>
    /// 
    /// Usage:
    /// 
    /// void doSomething(ILogger logger)
    /// {
    ///     logger.Log("Do something with " + something);
    /// }
    /// 
    /// </example>
    public sealed class DebugLogger : ILogger
    {
        /// <summary>
        /// Logs a message without specifying verbosity.
        /// </summary>
        /// <param name="message"> The message to log. </param>
        public void Log(string message)
        {
            // Debug.WriteLine is marked conditional on DEBUG, so in release builds the call is
            // dropped at the call site and nothing is written.
            Debug.WriteLine(message);
        }

        /// <summary>
        /// Logs a DEBUG log message.
        /// </summary>
        /// <param name="message"> The message to log. </param>
        /// <param name="e"> OPTIONAL: Exception belonging to the message (not written). </param>
        /// <param name="logWrapperType"> OPTIONAL: type of the calling wrapper class (used to specify the calling type instead of type of this logging class) </param>
        public void LogDebug(string message, Exception e = null, Type logWrapperType = null)
        {
            // The exception and wrapper type are ignored; only the prefixed message text reaches
            // the debug output.
            Debug.WriteLine("DEBUG: " + message);
        }

        /// <summary>
        /// Logs an INFO log message.
        /// </summary>
        /// <param name="message"> The message to log. </param>
        /// <param name="e"> OPTIONAL: Exception belonging to the message (not written). </param>
        /// <param name="logWrapperType"> OPTIONAL: type of the calling wrapper class (used to specify the calling type instead of type of this logging class) </param>
        public void LogInfo(string message, Exception e = null, Type logWrapperType = null)
        {
            // Each level only adds a fixed prefix, so "INFO: x" and "DEBUG: x" differ solely in
            // that prefix.
            Debug.WriteLine("INFO: " + message);
        }

        /// <summary>
        /// Logs a WARN log message.
        /// </summary>
        /// <param name="message"> The message to log. </param>
        /// <param name="e"> OPTIONAL: Exception belonging to the message (not written). </param>
        /// <param name="logWrapperType"> OPTIONAL: type of the calling wrapper class (used to specify the calling type instead of type of this logging class) </param>
        public void LogWarning(string message, Exception e = null, Type logWrapperType = null)
        {
            // The prefix here is "WARNING:" in upper case, unlike StoringLogger, which uses
            // "Warning:".
            Debug.WriteLine("WARNING: " + message);
        }

        /// <summary>
        /// Logs an ERROR log message.
        /// </summary>
        /// <param name="message"> The message to log. </param>
        /// <param name="e"> OPTIONAL: Exception belonging to the message (not written). </param>
        /// <param name="logWrapperType"> OPTIONAL: type of the calling wrapper class (used to specify the calling type instead of type of this logging class) </param>
        public void LogError(string message, Exception e = null, Type logWrapperType = null)
        {
            // Calls with a null message still write the prefix alone, because string concatenation
            // treats null as empty.
            Debug.WriteLine("ERROR: " + message);
        }
    }
}
