/*
 * Sets up the standard recorders: display layout, disks, library version and, on a background
 * thread, machine hardware. Each recorder is built through the base class's SafeFunction. The disk
 * and version recorders do all their recording in their constructors, while the display recorder
 * stays subscribed to display changes until it is disposed.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;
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
        private DisplayConfigurationRecorder _displayConfigurationRecorder;

        public static CommonRecorders Create(IStatistics statistics)
        {
            // Convenience overload that logs every level to the console.
            return new CommonRecorders(statistics, new ConsoleLogger(LogLevel.ALL));
        }

        public CommonRecorders(IStatistics statistics, Common.Infrastructure.ILogger logger) : base(statistics, logger)
        {
            _displayConfigurationRecorder = SafeFunction(() => new DisplayConfigurationRecorder(statistics, logger));
            _diskInfoRecorder = SafeFunction(() => new DiskInfoRecorder(statistics, logger));
            _statisticsVersionRecorder = SafeFunction(() => new StatisticsVersionRecorder(statistics, logger));

            // Start is called inside the lambda, so the hardware thread is launched as part of the
            // guarded construction and the field holds the started recorder.
            _hardwareInfoRecorder = SafeFunction(
                    () => 
                        new HardwareInfoRecorder(new HardwareInformation(logger), statistics, logger)
                            .Start<HardwareInfoRecorder>()
                );
        }

        /// <summary>
        /// Hides the base Dispose instead of overriding it; the class re-implements IDisposable,
        /// so calls through the interface also reach this method.
        /// </summary>
        public new void Dispose()
        {
            // Only the display recorder holds an event subscription, so it is released here before
            // the base class cleans up.
            _displayConfigurationRecorder = SafeDispose(_displayConfigurationRecorder);
            base.Dispose();
        }
    }
}
