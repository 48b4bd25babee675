using System;
using System.Runtime.CompilerServices;

namespace Briteza.Common.Logging
{
    /// <summary>
    /// Writes log entries prefixed with the class identifier and the calling member.
    /// </summary>
    public static class LogExtensions
    {
        public static void TraceCallerData(this ILog log, string classId, string message = null, [CallerMemberName] string method = null)
            => log.Trace(Format(classId, method, message));

        public static void DebugCallerData(this ILog log, string classId, string message = null, [CallerMemberName] string method = null)
            => log.Debug(Format(classId, method, message));

        public static void InfoCallerData(this ILog log, string classId, string message = null, [CallerMemberName] string method = null)
            => log.Info(Format(classId, method, message));

        public static void WarnCallerData(this ILog log, string classId, string message = null, Exception ex = null, [CallerMemberName] string method = null)
            => log.Warn(Format(classId, method, message), ex);

        public static void ErrorCallerData(this ILog log, string classId, string message = null, Exception ex = null, [CallerMemberName] string method = null)
            => log.Error(Format(classId, method, message), ex);

        private static string Format(string classId, string method, string message)
            => $"[{classId}.{method}] {message}";
    }
}
