/*
 * Turns each rotation change reported by a display rotation detector into one statistics record.
 * The constructor subscribes the handler, which maps the tracked monitor's rotation to 0, 90, 180
 * or 270 degrees. It then records that number under a key chosen by whether the rotation is valid
 * for the monitor.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public class DisplayRotationStatisticsWatcher : IDisplayRotationStatisticsWatcher
    {
        private IStatisticsRecorder _statisticsRecorder;
        private IDisplayRotationDetector _displayRotationDetector;

        /// <summary>
        /// The detector must not be null, because it is used at once to subscribe. A null recorder
        /// is not checked here and would only fail when the first change arrives.
        /// </summary>
        public DisplayRotationStatisticsWatcher(IStatisticsRecorder statisticsRecorder, IDisplayRotationDetector displayRotationDetector)
        {
            _statisticsRecorder = statisticsRecorder;
            _displayRotationDetector = displayRotationDetector;
            // The handler is never detached, so the detector keeps this watcher alive.
            _displayRotationDetector.RotationChanged += DisplayRotationChanged_RecordStatistics;
        }

        private void DisplayRotationChanged_RecordStatistics(object sender, RotationChangedEventArgs e)
        {
            int degreesOfRotation = 0;
            
            // For example, Rotate90Degrees on a monitor that supports it is recorded as 90 under
            // the supported key.
            switch ( e.TrackedMonitorRotation )
            {
                case MonitorRotation.RotateNone:
                    degreesOfRotation = 0;
                    break;

                case MonitorRotation.Rotate90Degrees:
                    degreesOfRotation = 90;
                    break;

                case MonitorRotation.Rotate180Degrees:
                    degreesOfRotation = 180;
                    break;

                case MonitorRotation.Rotate270Degrees:
                    degreesOfRotation = 270;
                    break;

                default:
                    // An unknown value is still recorded, with 0 degrees.
                    this.LogWarning($"Unrecognized display rotation value {e.TrackedMonitorRotation}");
                    break;
            }

            // Every change is recorded under one of two keys, depending on whether the tracked
            // monitor supports that rotation.
            if ( e.IsTrackedMonitorRotationValid )
            {
                _statisticsRecorder.Record("screen.orientation.supported", degreesOfRotation);
            }
            else
            {
                _statisticsRecorder.Record("screen.orientation.unsupported", degreesOfRotation);
            }
        }
    }
}
