using System.Globalization;
using System.Threading;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     Utility methods for threading.
    /// </summary>
    public static class ThreadingUtil
    {
        /// <summary>
        ///     Sets the current thread name using the supplied format and parameters.
        /// </summary>
        public static void SetCurrentThreadName(string format, params object[] formatParameters)
        {
            // Invariant culture keeps thread names the same on every locale. Format errors are
            // thrown here, outside the try.
            var name = string.Format(CultureInfo.InvariantCulture, format, formatParameters);
            try
            {
                // On .NET Framework a thread's name can be set only once; a second set throws and
                // is discarded below.
                Thread.CurrentThread.Name = name;
            }
            catch
            {
                // Discard exceptions as this is not critical, we are only setting the thread name for easier debugging
            }
        }
    }
}
