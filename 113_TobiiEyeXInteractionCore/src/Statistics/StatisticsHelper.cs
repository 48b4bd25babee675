/*
 * Builds the usage statistics engine for an application and ties it to a guard, so the engine is
 * rebuilt whenever permission to record or to transmit changes. Init works out the application
 * name and a numeric version, fills one Configuration object, and assigns the created engine to
 * the recorder. Each guard event handler disposes the current engine, updates that same shared
 * Configuration, and creates a replacement from it. Fields set in Init that a handler does not
 * touch, such as the temp-dir flag, carry over to every rebuilt engine.
 */
using System;
using System.IO;
using System.Reflection;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Common.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public static class StatisticsHelper
    {
        public static void Init(IStatisticsRecorder statisticsRecorder, IUserSettings settings, string applicationName,
            IStatisticsGuard statisticsGuard)
        {
            bool isDeployed = IsDeployed();

            if (!string.IsNullOrEmpty(settings.StatisticsTestGroup))
            {
                // A test group is added as a suffix, e.g. "App" with group "B" becomes "App_B".
                applicationName = applicationName + "_" + settings.StatisticsTestGroup;
            }

            var assemblyName = Assembly.GetExecutingAssembly().GetName().Version;
            // Major, minor and build are joined without separators, e.g. version 2.13.5 gives
            // "2135", which is later parsed to the integer 2135.
            string versionString = string.Format("{0}{1}{2}", assemblyName.Major, assemblyName.Minor,
                assemblyName.Build);

            var configuration = new Configuration();
            // Whether app is deployed
            // False if app is running from eg test machine
            // True if app is running from eg updated trayTool
            // Used to log statistics to Temp instead of ProgramData
            if (!isDeployed || DomainHelper.IsTobiiComputer)
            {
                configuration.DeveloperSessionToTempDir = true;
            }
            // The level is Allways when the guard allows recording and Case otherwise; the change
            // handler below applies the same rule again.
            configuration.RecordingLevel = statisticsGuard.CanRecordStatistics() ? Level.Allways : Level.Case;
            configuration.SubmissionPolicy = statisticsGuard.CanTransmitStatistics()
                ? SubmissionPolicy.Default
                : SubmissionPolicy.Disabled;
            configuration.UploadEveryDay = statisticsGuard.CanTransmitStatistics() ? true : false;

            // The handlers capture configuration, applicationName and versionString, so every
            // rebuilt engine reuses the name and version worked out here.
            statisticsGuard.CanRecordStatisticsChanged += (e, o) => RecreateStatistics(statisticsRecorder, configuration, applicationName, versionString, () => {
                configuration.RecordingLevel = statisticsGuard.CanRecordStatistics() ? Level.Allways : Level.Case;
            });

            statisticsGuard.CanTransmitStatisticsChanged += (e, o) => RecreateStatistics(statisticsRecorder, configuration, applicationName, versionString, () => {
                var canTransmit = statisticsGuard.CanTransmitStatistics();
                configuration.SubmissionPolicy = canTransmit
                    ? SubmissionPolicy.Default
                    : SubmissionPolicy.Disabled;
                // Effctively just a "test api data sending" setting
                configuration.UploadEveryDay = canTransmit ? true : false;
            });
            var stats = UsageStatistics.Create(applicationName, Int32.Parse(versionString), new StatisticsLogger(),
                configuration);

            statisticsRecorder.Statistics = stats;
        }

        private static void RecreateStatistics(IStatisticsRecorder statisticsRecorder, Configuration configuration, string applicationName, string versionString, Action action)
        {
            // Abruptly drop the statistics recorder reference,
            // and dispose of it beforehand, to make sure the lock on the file logger is released.
            statisticsRecorder.Statistics?.Dispose();
            // While the property is null, StatisticsRecorder.Record skips events instead of using
            // the disposed engine.
            statisticsRecorder.Statistics = null;

            // The configuration changes only after the old engine is gone, so the new engine is
            // the first to see the updated values.
            action();
            statisticsRecorder.Statistics = UsageStatistics.Create(applicationName, Int32.Parse(versionString),
                new StatisticsLogger(),
                configuration);
            new object().LogInfo("________________STATISTICS RECREATED!!__________");
        }

        private static bool IsDeployed()
        {
            // The match ignores case: a working directory such as C:\build\stage\bin becomes
            // C:\BUILD\STAGE\BIN, contains \STAGE\ and counts as not deployed.
            return !Directory.GetCurrentDirectory().ToUpperInvariant().Contains(@"\STAGE\");
        }
    }
}
