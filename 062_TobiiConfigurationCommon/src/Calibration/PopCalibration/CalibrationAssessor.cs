/*
 * Decides when a calibration session should restart because the user stalls. StartEvaluation must
 * run first: it sets the shared timestamps to -1, meaning none yet, and starts the progress clock.
 * ReceivedValidGazeData then runs per gaze sample and uses Delta and the timestamper's millisecond
 * clock to measure the time since the previous sample, since the last focus change and since the
 * last calibrated dot. ChangedFocus and SuccessfullyCalibratedADot only record the times those
 * checks read. Each restart raises RestartCalibration and increments NumberOfBadTries.
 */
using System;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public class CalibrationAssessor
    {
        private const int TimeWithGazeUntilRestart = 10000;
        private const int TimeThreshold = 4000;
        private const int TimeSinceUserAwayThreshold = 500;
        private readonly ITimestamper _timeStamper;
        private double _userChangedCalibrationTarget;
        private double _lastCalibratedDot;
        private double _lastReceivedGazeDataTimestamp;
        private double _lastTimeUserMadeProgress;

        public int NumberOfBadTries { get; private set; }

        public event EventHandler RestartCalibration = delegate { };

        public CalibrationAssessor(ITimestamper timeStamper)
        {
            _timeStamper = timeStamper;
        }

        public void StartEvaluation()
        {
            _userChangedCalibrationTarget = -1;
            _lastCalibratedDot = -1;
            _lastReceivedGazeDataTimestamp = -1;
            _lastTimeUserMadeProgress = _timeStamper.GetTimestampMs();
        }

        /// <summary>
        /// To be called each time valid gaze data is received
        /// </summary>
        public void ReceivedValidGazeData()
        {
            // The old value is read before it is overwritten, so the gap is measured between this
            // sample and the previous one. Right after StartEvaluation it is -1, so Delta returns
            // now+1. Once the clock is past 499 that exceeds 500, so the first sample takes the
            // presence-returned path.
            var lastTimestamp = _lastReceivedGazeDataTimestamp;
            _lastReceivedGazeDataTimestamp = _timeStamper.GetTimestampMs();
            if (Delta(lastTimestamp) > TimeSinceUserAwayThreshold)
            {
                this.LogInfo("there is a large gap between gaze data timestamps, assume user presence was lost and then returned");
                
                ChangedFocus();
                SuccessfullyCalibratedADot();
                return;
            }

            // Example: focus changed at 1000, the last dot was at 2000 and now is 6100. Both
            // deltas exceed 4000, so a restart fires. A focus change at 5000 would instead skip
            // this branch and leave only the 10000 check against the last progress.
            if (Delta(_userChangedCalibrationTarget) > TimeThreshold &&
                Delta(_lastCalibratedDot) > TimeThreshold)
            {
                this.LogInfo("a gap between gaze data timestamps is too large, should restart calibration");
                TriggerRestartOfCalibration();
            }
            else if (Delta(_lastTimeUserMadeProgress) > TimeWithGazeUntilRestart)
            {
                this.LogInfo("a gap between user progress timestamps is too large, should restart calibration");
                TriggerRestartOfCalibration();
            }
        }

        /// <summary>
        /// To be called when the user changes focus point (e.g. clicks, space, timeout)
        /// </summary>
        public void ChangedFocus()
        {
            _userChangedCalibrationTarget = _timeStamper.GetTimestampMs();
        }

        /// <summary>
        /// To be called on successful calibration 
        /// </summary>
        public void SuccessfullyCalibratedADot()
        {
            _lastCalibratedDot = _timeStamper.GetTimestampMs();
            _lastTimeUserMadeProgress = _lastCalibratedDot;
        }

        private void TriggerRestartOfCalibration()
        {
            this.LogInfo("Calibration restart triggering");

            NumberOfBadTries++;
            RestartCalibration(this, null);
        }

        private double Delta(double timestamp)
        {
            return _timeStamper.GetTimestampMs() - timestamp;
        }
    }
}
