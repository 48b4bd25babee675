/*
 * Records usage statistics for the "service" name. The files go to Tobii\Statistics under the
 * common application data folder.
 */
using System;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Logging.Statistics;

namespace Tobii.Service
{
    internal sealed class StatisticsHandler : IStatisticsHandler
    {
        private StatisticsRecorder _statisticsRecorder;

        public bool Initialized { get; private set; }

        /// <summary>
        /// The recorder is built here, but Init must run before it has a folder to write to.
        /// </summary>
        public StatisticsHandler()
        {
            var assemblyVersionProvider = new Tobii.Experience.Logging.AssemblyVersionProvider();
            var usageStatisticsFactory = new UsageStatisticsFactory(assemblyVersionProvider);

            _statisticsRecorder = new StatisticsRecorder(usageStatisticsFactory);
        }

        public void Init()
        {
            var statisticsPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Tobii", "Statistics");

            _statisticsRecorder.Init("service", null, statisticsPath);
            // Initialized turns true only after the recorder's Init returns without throwing.
            Initialized = true;
        }

        public void Record(string key, params object[] arguments)
        {
            // After Dispose the field is null, so this call does nothing.
            _statisticsRecorder?.Record(key, arguments);
        }

        public void Dispose()
        {
            _statisticsRecorder?.Dispose();
            // Clearing the field makes a second Dispose, and any later Record, do nothing.
            _statisticsRecorder = null;
        }
    }
}
