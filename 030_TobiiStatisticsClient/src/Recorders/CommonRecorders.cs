/*
 * Creates the standard set of system recorders for one statistics instance. The display, disk and
 * statistics-version recorders record as they are constructed, while hardware information is
 * gathered on a background thread. Each recorder is built inside its own SafeFunction call.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Recorders.System;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Hardware;

namespace Tobii.Statistics.Client.Recorders
{
    public class CommonRecorders : CommonRecordersCore, global::System.IDisposable
    {
        private readonly HardwareInfoRecorder _hardwareInfoRecorder;
        private readonly StatisticsVersionRecorder _statisticsVersionRecorder;
        private readonly DiskInfoRecorder _diskInfoRecorder;
        /// <summary>
        /// Not readonly because Dispose replaces it with the result of SafeDispose.
        /// </summary>
        private DisplayConfigurationRecorder _displayConfigurationRecorder;

        public static CommonRecorders Create(IStatistics statistics)
        {
            return new CommonRecorders(statistics, new ConsoleLogger(LogLevel.ALL));
        }

        public CommonRecorders(IStatistics statistics, ILogger logger) : base(statistics, logger)
        {
            _displayConfigurationRecorder = SafeFunction(() => new DisplayConfigurationRecorder(statistics, logger));
            _diskInfoRecorder = SafeFunction(() => new DiskInfoRecorder(statistics, logger));
            _statisticsVersionRecorder = SafeFunction(() => new StatisticsVersionRecorder(statistics, logger));
            // Start returns the recorder at once, and the hardware values arrive later from its
            // thread.
            _hardwareInfoRecorder = SafeFunction(() => new HardwareInfoRecorder(new HardwareInformation(logger), statistics, logger).Start<HardwareInfoRecorder>());
        }

        public void Dispose()
        {
            // The display recorder is the one field disposed here, which drops its system
            // display-settings subscription.
            _displayConfigurationRecorder = SafeDispose(_displayConfigurationRecorder);
            base.Dispose();
        }
    }
}
