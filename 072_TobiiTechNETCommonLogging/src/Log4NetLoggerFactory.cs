/*
 * Hands out loggers built from a type or a name, and changes the level range of the configured
 * appenders while the program runs. Both level methods go through SetFilterLevels. It reads the
 * default log4net repository as a Hierarchy, rewrites the minimum and maximum of each appender
 * whose first filter is a LevelRangeFilter, and then raises the configuration-changed event. Its
 * progress lines go through the LogInfo extension, so they are logged under this factory's type.
 */
using System;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Variant for Log4Net.
    /// </summary>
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
            // Debug mode lets every level from Debug up to Fatal pass.
            SetFilterLevels(log4net.Core.Level.Debug, log4net.Core.Level.Fatal);
        }

        public void SetLoggingLevelInfo()
        {
            // Info mode lets levels from Info through Error pass.
            SetFilterLevels(log4net.Core.Level.Info, log4net.Core.Level.Error);
        }

        private void SetFilterLevels(log4net.Core.Level min, log4net.Core.Level max)
        {
            try
            {
                this.LogInfo($"Setting filter levels to {min}-{max}");
                // The cast throws if the repository is not a Hierarchy, and the catch below then
                // logs the exception instead of letting it escape to the caller.
                var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
                this.LogInfo($"repository {hierarchy.Name}, threshold = {hierarchy.Threshold}");
                foreach (var appender in hierarchy.GetAppenders())
                {
                    this.LogInfo($"Processing appender {appender.Name}: skeleton {appender is log4net.Appender.AppenderSkeleton}, {appender.GetType().Name}");
                    if (appender is log4net.Appender.AppenderSkeleton skel)
                    {
                        if (skel.FilterHead is null)
                        {
                            this.LogInfo($"Processing appender skeleton {skel.Name}: filter is empty");
                        }
                        else
                        {
                            this.LogInfo($"Processing appender skeleton {skel.Name}: filter {skel.FilterHead is log4net.Filter.LevelRangeFilter}, {skel.FilterHead.GetType().Name}");
                        }
                        // Only the head of the filter chain is checked. An appender with no
                        // filter, or with its LevelRangeFilter further down the chain, keeps its
                        // old levels.
                        if (skel.FilterHead is log4net.Filter.LevelRangeFilter range)
                        {
                            range.LevelMin = min;
                            range.LevelMax = max;
                            this.LogInfo("min and max set");
                        }
                    }
                }

                this.LogInfo("Filter levels are set");
                // The event is raised once, after the loop, rather than once per appender.
                hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
                this.LogInfo("Configuration changed event procession completed");
            }
            catch (Exception e)
            {
                this.LogError("Exception caught:", e);
            }
        }
    }
}
