/*
 * Base for recorders that send named events to a shared IStatistics sink, prefixing each key with
 * the recorder's name, and that wrap creation and disposal so failures are logged as warnings
 * instead of thrown.
 */
using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Recorders
{
    public abstract class BaseRecorder
    {
        protected readonly ILogger Logger;
        private readonly IStatistics _statistics;
        private readonly string _prefix;

        protected BaseRecorder(IStatistics statistics, ILogger logger, string prefix = "")
        {
            Logger = logger;
            _prefix = prefix;
            _statistics = statistics;
        }

        /// <summary>
        /// Builds the key as prefix, dot, id: prefix "common.lifecycle" with id "start" gives
        /// "common.lifecycle.start", and an empty prefix still adds the dot, giving ".start".
        /// </summary>
        protected void Record(string id, Level level, params object[] arguments)
        {
            _statistics.Record(_prefix + "." + id, level, arguments);
        }

        /// <summary>
        /// Any exception from the factory is logged and swallowed, and default(T) comes back (null
        /// for classes), so a field set from it may be null.
        /// </summary>
        protected T SafeFunction<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception e)
            {
                Logger.Warning("Unable to create recorder.");
                Logger.Warning(e.Message);
            }

            return default(T);
        }

        /// <summary>
        /// Always returns default(T), so callers write field = SafeDispose(field) and a second call
        /// sees null and skips disposing.
        /// </summary>
        protected T SafeDispose<T>(T element) 
            where T : IDisposable
        {
            if (element == null) return default(T);

            try
            {
                element.Dispose();
            }
            catch (Exception e)
            {
                Logger.Warning("Unable to dispose recorder.");
                Logger.Warning(e.Message);
            }

            return default(T);
        }
    }
}
