/*
 * Adapts the project's ILogger onto log4net and adds a factory that creates a new adapter on each
 * request and can retune level filters at runtime. The static constructor loads log4net's XML
 * configuration once, before any adapter exists, so all adapters share that configuration. When a
 * call carries an exception, it is split into a short line at the requested level plus a second
 * entry holding the full exception.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Tobii.Experience.Logging.Abstractions;
using ILogger = Tobii.Experience.Logging.Abstractions.ILogger;

namespace Tobii.Experience.Logging
{
    public sealed class Log4NetLogger : ILogger
    {
        private readonly Type _type;
        private readonly ILog _l4NLogger;

        static Log4NetLogger()
        {
            // Runs once, before the first adapter is built, and reads log4net settings from the
            // application configuration file, so no constructor has to configure anything.
            XmlConfigurator.Configure();
        }

        public Log4NetLogger(Type type)
        {
            _type = type;
            _l4NLogger = LogManager.GetLogger(type);
        }

        /// <summary>
        /// The name-based constructor leaves _type null, so unless a logWrapperType is passed,
        /// log4net receives null as the stack boundary type.
        /// </summary>
        public Log4NetLogger(string name)
        {
            _l4NLogger = LogManager.GetLogger(name);
        }

        /// <inheritdoc />
        public void LogDebug(string message, Exception? e = null, Type? logWrapperType = null)
        {
            // logWrapperType wins over the constructor type; log4net uses this type as the stack
            // boundary when it resolves caller location.
            _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Debug, message, e);
        }

        /// <inheritdoc />
        public void LogInfo(string message, Exception? e = null, Type? logWrapperType = null)
        {
            if (e == null)
            {
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Info, message, null);
            }
            else
            {
                // Example: "Save failed" with an exception whose message is "Disk full" logs "Save
                // failed (Disk full)" at Info without the exception, then "Save failed" at Debug
                // with the exception and its stack trace.
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Info, message + " (" + e.Message + ")", null);
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Debug, message, e);
            }
        }

        /// <inheritdoc />
        public void LogWarning(string message, Exception? e = null, Type? logWrapperType = null)
        {
            if (e == null)
            {
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Warn, message, null);
            }
            else
            {
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Warn, message + " (" + e.Message + ")", null);
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Debug, message, e);
            }
        }

        /// <inheritdoc />
        public void LogError(string message, Exception? e = null, Type? logWrapperType = null)
        {
            if (e == null)
            {
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Error, message, null);
            }
            else
            {
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Error, message + " (" + e.Message + ")", null);
                // Errors escalate differently: the full exception goes out at Fatal rather than
                // Debug.
                _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Fatal, message, e);
            }
        }
    }

    public class Log4NetLoggerFactory : ILoggerProvider
    {
        public ILogger GetLogger(Type type)
        {
            return new Log4NetLogger(type);
        }

        public ILogger GetLogger(string name)
        {
            return new Log4NetLogger(name);
        }

        public void SetLoggingLevelDebug()
        {
            SetFilterLevels(Level.Debug, Level.Fatal);
        }

        public void SetLoggingLevelInfo()
        {
            // Info through Error excludes both Debug and Fatal, so the Fatal entry LogError writes
            // for exceptions is filtered out too.
            SetFilterLevels(Level.Info, Level.Error);
        }

        /// <summary>
        /// An appender is changed only when its first filter (FilterHead) is a LevelRangeFilter;
        /// other appenders keep their levels.
        /// </summary>
        private void SetFilterLevels(Level min, Level max)
        {
            try
            {
                this.LogInfo($"Setting filter levels to {min}-{max}");
                // This cast needs the default log4net Hierarchy repository; any other repository
                // type throws and is handled by the catch below.
                var hierarchy = (log4net.Repository.Hierarchy.Hierarchy) LogManager.GetRepository();
                this.LogInfo($"repository {hierarchy.Name}, threshold = {hierarchy.Threshold}");
                foreach (var appender in hierarchy.GetAppenders())
                {
                    this.LogInfo(
                        $"Processing appender {appender.Name}: skeleton {appender is AppenderSkeleton}, {appender.GetType().Name}");
                    var skeleton = appender as AppenderSkeleton;
                    if (skeleton != null)
                    {
                        if (skeleton.FilterHead == null)
                        {
                            this.LogInfo($"Processing appender skeleton {skeleton.Name}: filter is empty");
                        }
                        else
                        {
                            this.LogInfo(
                                $"Processing appender skeleton {skeleton.Name}: filter {skeleton.FilterHead is log4net.Filter.LevelRangeFilter}, {skeleton.FilterHead.GetType().Name}");
                        }

                        var filter = skeleton.FilterHead as log4net.Filter.LevelRangeFilter;
                        if (filter != null)
                        {
                            filter.LevelMin = min;
                            filter.LevelMax = max;
                            this.LogInfo("min and max set");
                        }
                    }
                }

                this.LogInfo("Filter levels are set");
                hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
                this.LogInfo("Configuration changed event procession completed");
            }
            catch (Exception e)
            {
                // An exception from the steps above is logged here and not passed back to the
                // caller.
                this.LogError("Exception caught:", e);
            }
        }
    }
}
