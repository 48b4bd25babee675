/*
 * Log levels in rising severity, with OFF far above all others.
 */
using Tobii.Statistics.Client.Utils;

namespace Tobii.Statistics.Client.Utils
{
    public enum LogLevel
    {
        ALL,
        DEBUG,
        INFO,
        WARNING,
        ERROR,
        OFF = 666
    }
}
