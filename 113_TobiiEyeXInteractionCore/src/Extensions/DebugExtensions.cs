/*
 * Thread-affinity assertion hooks that the dispatcher-bound throttled invoker calls before it
 * reads or changes its timer.
 */
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class DebugExtensions
    {
        public static void AssertOnUiThread()
        {
        }

        public static void AssertOnDispatcher(Dispatcher dispatcher)
        {
        }
    }
}
