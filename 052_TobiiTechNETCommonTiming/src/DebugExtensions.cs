/*
 * Gives a dispatcher check hook for debug builds only. Because of Conditional("DEBUG"), every call
 * to it is compiled away unless DEBUG is defined.
 */
using System.Diagnostics;
using System.Windows.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
    public static class DebugExtensions
    {
        [Conditional("DEBUG")]
        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static void AssertOnDispatcher(Dispatcher dispatcher) { }
    }
#pragma warning restore 1591
}
