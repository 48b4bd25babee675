using System;
using System.Runtime.CompilerServices;

namespace Briteza.ElementDetection.Utils.Logging
{
    /// <summary>
    /// Provides methods to log messages.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Callback action for trace logs.
        /// </summary>
        public static Action<string> TraceCallback { get; set; }

        /// <summary>
        /// Callback action for debug logs.
        /// </summary>
        public static Action<string> DebugCallback { get; set; }

        /// <summary>
        /// Callback action for info logs.
        /// </summary>
        public static Action<string> InfoCallback { get; set; }

        /// <summary>
        /// Callback action for warn logs.
        /// </summary>
        public static Action<string, Exception> WarnCallback { get; set; }

        /// <summary>
        /// Callback action for error logs.
        /// </summary>
        public static Action<string, Exception> ErrorCallback { get; set; }

        /// <summary>
        /// Callback action for fatal logs.
        /// </summary>
        public static Action<string, Exception> FatalCallback { get; set; }

        /// <summary>
        /// Writes a trace log message.
        /// </summary>
        /// <param name="className">Name of the containing class.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="memberName">Name of the calling member.</param>
        public static void Trace(string className, string message = null, [CallerMemberName] string memberName = null)
        {
            WriteLog(TraceCallback, className, message, memberName);
        }

        /// <summary>
        /// Writes a debug log message.
        /// </summary>
        /// <param name="className">Name of the containing class.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="memberName">Name of the calling member.</param>
        public static void Debug(string className, string message = null, [CallerMemberName] string memberName = null)
        {
            WriteLog(DebugCallback, className, message, memberName);
        }

        /// <summary>
        /// Writes an info log message.
        /// </summary>
        /// <param name="className">Name of the containing class.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="memberName">Name of the calling member.</param>
        public static void Info(string className, string message = null, [CallerMemberName] string memberName = null)
        {
            WriteLog(InfoCallback, className, message, memberName);
        }

        /// <summary>
        /// Writes a warn log message.
        /// </summary>
        /// <param name="className">Name of the containing class.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="ex">Exception to log.</param>
        /// <param name="memberName">Name of the calling member.</param>
        public static void Warn(string className, string message = null, Exception ex = null, [CallerMemberName] string memberName = null)
        {
            WriteLog(WarnCallback, className, message, ex, memberName);
        }

        /// <summary>
        /// Writes an error log message.
        /// </summary>
        /// <param name="className">Name of the containing class.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="ex">Exception to log.</param>
        /// <param name="memberName">Name of the calling member.</param>
        public static void Error(string className, string message = null, Exception ex = null, [CallerMemberName] string memberName = null)
        {
            WriteLog(ErrorCallback, className, message, ex, memberName);
        }

        /// <summary>
        /// Writes a fatal log message.
        /// </summary>
        /// <param name="className">Name of the containing class.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="ex">Exception to log.</param>
        /// <param name="memberName">Name of the calling member.</param>
        public static void Fatal(string className, string message = null, Exception ex = null, [CallerMemberName] string memberName = null)
        {
            WriteLog(FatalCallback, className, message, ex, memberName);
        }

        private static void WriteLog(Action<string> callback, string className, string message = null, [CallerMemberName] string memberName = null)
        {
            // The prefix has the form "Class.Member", with " - message" added only when there is a
            // message, for example "Element.Activate - clicked".
            message = string.IsNullOrEmpty(message) ? $"{className}.{memberName}" : $"{className}.{memberName} - {message}";

            try
            {
                // A callback that is not set makes this log level a no-op.
                callback?.Invoke(message);
            }
            catch (Exception) { /* Logging must be very robust, do not throw to enable sourrounding logic to continue. */ }
        }

        /// <summary>
        /// This is the variant for levels that carry an exception; ex is passed through unchanged
        /// and may be null.
        /// </summary>
        private static void WriteLog(Action<string, Exception> callback, string className, string message = null, Exception ex = null, [CallerMemberName] string memberName = null)
        {
            // The prefix is built the same way as in the overload above, so all log levels share
            // one format.
            message = string.IsNullOrEmpty(message) ? $"{className}.{memberName}" : $"{className}.{memberName} - {message}";

            try
            {
                callback?.Invoke(message, ex);
            }
            catch (Exception) { /* Logging must be very robust, do not throw to enable sourrounding logic to continue. */ }
        }
    }
}
