using System.Runtime.CompilerServices;

namespace Briteza.Overlays.Core.Logging
{
    /// <summary>
    /// Writes log entries prefixed with the class identifier and the calling member.
    /// </summary>
    public static class LogExtensions
    {
        public static void TraceCallerData(this ILog log, string classId, string message = null, [CallerMemberName] string caller = null)
            => log.Trace(Format(classId, caller, message));

        public static void DebugCallerData(this ILog log, string classId, string message = null, [CallerMemberName] string caller = null)
            => log.Debug(Format(classId, caller, message));

        public static void WarnCallerData(this ILog log, string classId, string message = null, [CallerMemberName] string caller = null)
            => log.Warn(Format(classId, caller, message));

        private static string Format(string classId, string caller, string message)
            => $"[{classId}.{caller}] {message}";
    }
}
