/*
 * Lists the notices the server pushes to a client about the eye tracker. They cover connection and
 * info changes, track status visibility, gaze samples, calibration progress and results, the
 * tracked eye and firmware upgrades. Every method is one-way: the server sends without waiting,
 * and the client can return no value or fault. Each method carries an EventIdentifier that names
 * its EyeControlServiceEventId value.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using System.Windows;
    using Data;
    using ServiceBase;

    [ServiceContract]
    public interface IEyeTrackerServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.TrackStatusVisibilityChanged)]
        void OnTrackStatusVisibilityChanged(bool visible);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ConnectionStateChanged)]
        void OnConnectionStateChanged(bool isConnected);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.EyeTrackerInfoChanged)]
        void OnEyeTrackerInfoChanged(EyeTrackerInfo info);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CalibrationPlaneSizeChanged)]
        void OnCalibrationPlaneSizeChanged(Size size);

        /// <summary>
        /// Gaze samples come as TimestampedPoint; the raw stream below uses RawGazeDataItem and has
        /// its own event id.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.GazeData)]
        void OnGazeData(TimestampedPoint item);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CalibrationStarted)]
        void OnCalibrationStarted();

        /// <summary>
        /// The next calibration target arrives as a TimestampedPoint, the same type that OnGazeData
        /// uses.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CalibrationMoveToNextPoint)]
        void OnCalibrationMoveToNextPoint(TimestampedPoint nextPoint);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CalibrationCalculationStarted)]
        void OnCalibrationCalculationStarted();

        /// <summary>
        /// Carries only a CalibrationOperationOutcome; a CalibrationResult is delivered separately
        /// through OnCalibrationChanged.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CalibrationFinished)]
        void OnCalibrationFinished(CalibrationOperationOutcome outcome);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CalibrationChanged)]
        void OnCalibrationChanged(CalibrationResult result);

        /// <summary>
        /// Uses the Eye type, not the TrackedEye enum from Settings.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.TrackedEyeChanged)]
        void OnTrackedEyeChanged(Eye trackedEye);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.RawGazeData)]
        void OnRawGazeData(RawGazeDataItem item);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.FirmwareUpgradeStarted)]
        void OnFirmwareUpgradeStarted();

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.FirmwareUpgradeEnded)]
        void OnFirmwareUpgradeEnded(FirmwareUpgradeResult result);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.FirmwareUpgradeProgress)]
        // ReSharper disable once TooManyArguments
        void OnFirmwareUpgradeProgress(bool isIndeterminate, string message, int currentStep, int numberOfSteps, int percent);
    }
}
