/*
 * Describes the eye tracker operations a client can call remotely. They cover reading tracker
 * state and gaze position, showing or hiding the track status display, and running or editing
 * calibrations. They also move calibrations to and from files and user profiles, set the
 * calibration plane and upgrade firmware. Each property getter is its own WCF operation, so every
 * read is a round trip to the server. Results of calibration and firmware upgrade arrive through
 * IEyeTrackerServiceCallback, not through return values.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Windows;
    using Data;
    using ServiceBase;
    using Settings;

    [ServiceContract(CallbackContract = typeof(IEyeTrackerServiceCallback))]
    public interface IEyeTrackerService
    {
        EyeTrackerInfo EyeTrackerInfo { [OperationContract] get; }

        bool IsEyeTrackerAvailable { [OperationContract] get; }

        bool IsEyeTrackerConnected { [OperationContract] get; }

        /// <summary>
        /// The only getter here that declares a typed fault, so reading it may throw
        /// FaultException&lt;ServiceFaultDescriptor&gt;.
        /// </summary>
        Point CurrentCoordinate { [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))] get; }

        Eye TrackedEye { [OperationContract] get; }

        bool IsTrackStatusVisible { [OperationContract] get; }

        [OperationContract]
        void ShowTrackStatus();

        [OperationContract]
        void ShowTrackStatusWith(TrackStatusSettings settings);

        [OperationContract]
        void ShowTrackStatusAt(Point location, Size size);

        [OperationContract]
        void HideTrackStatus();

        /// <summary>
        /// Changes to this value are pushed as OnCalibrationChanged, which carries the same
        /// CalibrationResult type.
        /// </summary>
        CalibrationResult CurrentCalibration { [OperationContract] get; }

        bool IsCalibrating { [OperationContract] get; }

        string CurrentCalibrationFirmwareVersion { [OperationContract] get; }

        /// <summary>
        /// Returns nothing and declares no fault; progress and outcome arrive through the
        /// calibration callbacks.
        /// </summary>
        [OperationContract]
        void Calibrate(CalibrationSettings settings);

        /// <summary>
        /// Unlike Calibrate, this method and the next two declare ServiceFaultDescriptor, so their
        /// failures reach the client as typed faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void RecalibrateWithSettings(CalibrationSettings settings, IEnumerable<Point> targetPointsForRecalibration);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void Recalibrate(IEnumerable<Point> targetPointsForRecalibration);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void RemoveCalibrationPoints(IEnumerable<Point> targetPointsToBeRemoved);

        [OperationContract]
        void InterruptCalibration();

        [OperationContract]
        void StepCalibration();

        [OperationContract]
        void SaveCalibrationToFile(string filePath);

        [OperationContract]
        void LoadCalibrationFromFile(string filePath);

        [OperationContract]
        void SaveCalibrationToUserProfile(string userProfileName);

        [OperationContract]
        void LoadCalibrationFromUserProfile(string userProfileName);

        /// <summary>
        /// Updates are pushed through OnCalibrationPlaneSizeChanged with the new Size.
        /// </summary>
        Size CalibrationPlaneSize { [OperationContract] get; }

        [OperationContract]
        void SetCalibrationPlane(CalibPlaneParameters calibPlaneParameters);

        [OperationContract]
        void ShowEyeTrackerBrowser();

        bool CanUpgradeFirmware { [OperationContract] get; }

        bool IsFirmwareUpgradeInProgress { [OperationContract] get; }

        /// <summary>
        /// Returns nothing; progress and the result are reported through OnFirmwareUpgradeProgress
        /// and OnFirmwareUpgradeEnded.
        /// </summary>
        [OperationContract]
        void BeginFirmwareUpgrade(string firmwareFilePath);
    }
}
