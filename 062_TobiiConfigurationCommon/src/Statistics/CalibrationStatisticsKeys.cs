/*
 * String keys for statistics events, dotted and grouped by prefix: app lifecycle, calibration info
 * and outcomes, process steps, per-point events and point accuracy results. These are const
 * fields, so callers compile the values in, and a changed string only takes effect in assemblies
 * rebuilt against it.
 */
namespace Tobii.Configuration.Common.Statistics
{
    public static class CalibrationStatisticsKeys
    {

        public const string AppStartup = "app.startup";
        public const string AppCrashed = "app.crashed";

        public const string CalibrationInfoPlatformType = "calibration.info.eyetracker.platformtype";
        public const string CalibrationCompletedSuccess = "calibration.completed.success";
        public const string CalibrationCanceled = "calibration.canceled";
        /// <summary>
        /// Failed shares the calibration.completed prefix with success and duration, but the
        /// canceled key does not use it.
        /// </summary>
        public const string CalibrationFailed = "calibration.completed.failed";
        public const string CalibrationDuration = "calibration.completed.duration";
        public const string CalibrationRecalibrationDone = "calibration.recalibration.done";
        public const string CalibrationGuestCalibrationDone = "calibration.guestcalibration.done";
        public const string CalibrationNewCalibrationDone = "calibration.newcalibration.done";

        public const string InitCalibrationProcess = "calibration.init";
        public const string EyetrackerConnectionError = "calibration.connection.error";
        public const string RestartCalibration = "calibration.restarted";
        public const string BadCalibration = "calibration.bad.calibration";
        public const string SetCalibrationPoints = "calibration.points.set";
        public const string StartCalibration = "calibration.started";

        /// <summary>
        /// Per-point events sit under calibration.point, and the result lists under
        /// calibration.points.
        /// </summary>
        public const string FocusedChanged = "calibration.point.focus.change";
        public const string CalibratePoint = "calibration.point.calibrated";

        public const string ComputeAndSetCalibration = "calibration.compute.set";

        public const string UserLeft = "calibration.user.left";

        public const string Precisions = "calibration.points.precisions";
        public const string Biases = "calibration.points.biases";
    }
}
