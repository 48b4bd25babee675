using System.Runtime.CompilerServices;
using Briteza.Common.Logging;
using Briteza.Keyboard.Core.Utilities.Logging;

namespace Briteza.Keyboard.Core.Utilities.Extensions
{
    public static class LogExtensions
    {
        /// <summary>
        /// Traces a method call with its arguments: "[Key] Send(key=A, keyEvent=Down)".
        /// </summary>
        public static void TraceMethod(this ILog log, LogMessageCategories category, Arguments arguments, [CallerMemberName] string method = null)
        {
            log.Trace($"[{category}] {method}({arguments})");
        }
    }
}
