namespace Tobii.Experience.Streaming.DeviceAdapter.Capability
{
  /// <summary>
  /// Device capability types corresponding to the stream types and capabilities in the compound api
  /// </summary>
  public enum DeviceCapability
  {
    /// <summary>
    /// Can write display area. (legacy capability that will never return TRUE again)
    /// </summary>
    DisplayAreaWritable,

    /// <summary>
    /// Can calibrate gaze.
    /// </summary>
    Calibration2D,

    /// <summary>
    /// Can write 3D calibration. (legacy capability that will never return TRUE again)
    /// </summary>
    Calibration3D,

    /// <summary>
    /// Can read from persistent memory (deprecated).
    /// </summary>
    PersistentStorage,

    /// <summary>
    /// Can calibrate for each eye.
    /// </summary>
    CalibrationPerEye,

    /// <summary>
    /// Can stream combined 3d gaze data.
    /// </summary>
    CompoundStreamWearable3DGazeCombined,

    /// <summary>
    /// Can do eye tracking on a per-user basis (deprecated).
    /// </summary>
    FaceType,

    /// <summary>
    /// Can stream user position guide data in normalized space.
    /// </summary>
    CompoundStreamUserPositionGuideXY,

    /// <summary>
    /// Can stream user position guide data in millimeters space.
    /// </summary>
    CompoundStreamUserPositionGuideZ,

    /// <summary>
    /// Can stream low quality cropped images.
    /// </summary>
    CompoundStreamWearableLimitedImage,

    /// <summary>
    /// Can stream pupil diameter data.
    /// </summary>
    CompoundStreamWearablePupilDiameter,

    /// <summary>
    /// Can stream pupil position data.
    /// </summary>
    CompoundStreamWearablePupilPosition,

    /// <summary>
    /// Can stream eye openness data.
    /// </summary>
    CompoundStreamWearableEyeOpenness,

    /// <summary>
    /// Can stream 3d gaze data per eye.
    /// </summary>
    CompoundStreamWearable3DGazePerEye,

    /// <summary>
    /// Can stream user position guide data in normalized space for wearables.
    /// </summary>
    CompoundStreamWearableUserPositionGuideXY,

    /// <summary>
    /// Can stream gaze data in leye, reye, and gaze ray coordinate system.
    /// </summary>
    CompoundStreamWearableTrackingImprovements,

    /// <summary>
    /// Can measure distance from user to interesected element in scene.
    /// </summary>
    CompoundStreamWearableConvergenceDistance,

    /// <summary>
    /// Can stream warnings and faults for user positioning on HMD.
    /// </summary>
    CompoundStreamWearableImproveUserPositionHMD,

    /// <summary>
    /// Can stream warnings and faults if too close to device.
    /// </summary>
    CompoundStreamWearableIncreaseEyeRelief,

    /// <summary>
    /// Can receive eyeball center notifications.
    /// </summary>
    EyeballCenter,

    /// <summary>
    /// Can retrieve diagnostic images from the device on demand.
    /// </summary>
    DiagnosticImagesRetrieve,

    /// <summary>
    /// Can wake and start a device that is in powersave mode.
    /// </summary>
    RemoteWake,

    /// <summary>
    /// Can set power state/mode.
    /// </summary>
    PowerSave,

    /// <summary>
    /// Can subscribe to face identification state and perform enrollment.
    /// </summary>
    FaceId,

    /// <summary>
    /// Can retrieve device and client logs.
    /// </summary>
    LogsRetrieve,

    /// <summary>
    /// Can detect presence faults and warnings.
    /// </summary>
    Presence,

    /// <summary>
    /// Can be notified about faults.
    /// </summary>
    Faults,

    /// <summary>
    /// Can be notified about warnings.
    /// </summary>
    Warnings,

    /// <summary>
    /// Can detect ambient light level faults and warnings.
    /// </summary>
    AmbientLightLevel,

    /// <summary>
    /// Has the GazePoint capability.
    /// </summary>
    GazePoint,

    /// <summary>
    /// Has the GazeOrigin capability.
    /// </summary>
    GazeOrigin,

    /// <summary>
    /// Has the EyePositionNormalized capability.
    /// </summary>
    EyePositionNormalized,

    /// <summary>
    /// Has the UserPresence capability.
    /// </summary>
    UserPresence,

    /// <summary>
    /// Has the HeadPose capability.
    /// </summary>
    HeadPose,

    /// <summary>
    /// Has the GazeData capability.
    /// </summary>
    GazeData,

    /// <summary>
    /// Has the DigitalSyncPort capability.
    /// </summary>
    DigitalSyncPort,

    /// <summary>
    /// Has the DiagnosticsImage capability.
    /// </summary>
    DiagnosticsImage,

    /// <summary>
    /// Has the UserPositionGuide capability.
    /// </summary>
    UserPositionGuide,

    /// <summary>
    /// Has the WearableConsumer capability.
    /// </summary>
    WearableConsumer,

    /// <summary>
    /// Has the WearableAdvanced capability.
    /// </summary>
    WearableAdvanced,

    /// <summary>
    /// Has the WearableFoveatedGaze capability.
    /// </summary>
    WearableFoveatedGaze,

    /// <summary>
    /// Has the ResponsiveGazePoint capability.
    /// </summary>
    ResponsiveGazePoint,

    /// <summary>
    /// Has the ImageStream capability.
    /// </summary>
    ImageStream,

    /// <summary>
    /// Has the CleanIrStream capability.
    /// </summary>
    CleanIrStream,

    /// <summary>
    /// Has the CustomBinaryStream capability.
    /// </summary>
    CustomBinaryStream,

    /// <summary>
    /// Has the LowFreqHeadRotationStream capability.
    /// </summary>
    LowFreqHeadRotationStream,

    /// <summary>
    /// Has the LowFreqHeadPositionStream capability.
    /// </summary>
    LowFreqHeadPositionStream,

    /// <summary>
    /// Has the MultiFaceStream capability.
    /// </summary>
    MultiFaceStream,

    /// <summary>
    /// Has the ImageCollectionStream capability.
    /// </summary>
    ImageCollectionStream,

    /// <summary>
    /// Has the WearableLimitedImageStream capability.
    /// </summary>
    WearableLimitedImageStream,

    /// <summary>
    /// Has the SecondaryCameraImageStream capability.
    /// </summary>
    SecondaryCameraImageStream,

    /// <summary>
    /// Has the DataCollectionStream capability.
    /// </summary>
    DataCollectionStream,

    /// <summary>
    /// Has the EntrancePupilPositionStream capability.
    /// </summary>
    EntrancePupilPositionStream,

    /// <summary>
    /// Has the CameraImageStream capability.
    /// </summary>
    CameraImageStream,

    /// <summary>
    /// Has the WearableDiagnosticsImageStream capability.
    /// </summary>
    WearableDiagnosticsImageStream,

    /// <summary>
    /// Has the WearableImageStream capability.
    /// </summary>
    WearableImageStream,

    /// <summary>
    /// Has the FacialLandmarks3dStream capability.
    /// </summary>
    FacialLandmarks3dStream,

    /// <summary>
    /// Has the RemoteCamerasChangedStream capability.
    /// </summary>
    RemoteCamerasChangedStream,

    /// <summary>
    /// Can track the head in six degrees of freedom within its track box.
    /// </summary>
    SixDofTrackbox,
    FaceIdEnroll = FaceId,
    Calibration = Calibration2D
  }

  /// <summary>
  /// This class serves as access to the devices capabilities.
  /// </summary>
  public interface IDeviceCapabilities
  {
    /// <summary>
    /// Gets whether the capability to report ambient light level is available.
    /// </summary>
    /// <returns>true if the device HasAmbientLightLevel, false otherwise.</returns>
    bool HasAmbientLightLevel { get; }

    /// <summary>
    /// Gets whether the device capabilities include Gaze object.
    /// </summary>
    /// <returns>true if the device HasGaze, false otherwise.</returns>
    bool HasGaze { get; }

    /// <summary>
    /// Gets whether the capability to detect and report out of presence is available.
    /// </summary>
    /// <returns>true if the device HasPresence, false otherwise.</returns>
    bool HasPresence { get; }

    /// <summary>
    /// Gets whether the capability to provide User presence is available.
    /// </summary>
    /// <returns>true if the device HasUserPresence, false otherwise.</returns>
    bool HasUserPresence { get; }

    /// <summary>
    /// Gets whether the capability to receive facil ID state and enroll a user is available.
    /// </summary>
    /// <returns>true if the device HasFaceId, false otherwise.</returns>
    bool HasFaceId { get; }

    /// <summary>
    /// Gets whether the capability to report 3d head position and orientation is available.
    /// </summary>
    /// <returns>true if the device HasHeadPose, false otherwise.</returns>
    bool HasHeadPose { get; }

    /// <summary>
    /// Gets whether the capability to provide low frequency head rotation test is available.
    /// </summary>
    /// <returns>true if the device HasLowFreqHeadRotation, false otherwise.</returns>
    bool HasLowFreqHeadRotation { get; }

    /// <summary>
    /// Gets whether the capability to provide low frequency head position is available.
    /// </summary>
    /// <returns>true if the device HasLowFreqHeadPosition, false otherwise.</returns>
    bool HasLowFreqHeadPosition { get; }

    /// <summary>
    /// Gets whether the capability to report gaze for more than one user is available.
    /// </summary>
    /// <returns>true if the device HasMultiFace, false otherwise.</returns>
    bool HasMultiFace { get; }

    /// <summary>
    ///  Gets whether the capability of providing guidance to help users position
    ///  themselves in the tracking volume is available.
    /// </summary>
    /// <returns>true if the device HasUserPositionGuidee, false otherwise.</returns>
    bool HasUserPositionGuide { get; }

    /// <summary>
    /// Gets whether the capability to report eyeball center.
    /// </summary>
    /// <returns>true if the device HasEyeballCenter, false otherwise.</returns>
    bool HasEyeballCenter { get; }

    /// <summary>
    /// Gets whether the capability to provide SecondaryCameraImage is available.
    /// </summary>
    /// <returns>true if the device HasSecondaryCameraImage, false otherwise.</returns>
    bool HasSecondaryCameraImage { get; }

    /// <summary>
    /// Gets whether the capability to provide facial landmarks is available.
    /// </summary>
    /// <returns>true if the device HasFacialLandmarks3d, false otherwise.</returns>
    bool HasFacialLandmarks3d { get; }

    /// <summary>
    /// Gets whether the capability to report remote cameras changed is available.
    /// </summary>
    /// <returns>true if the device HasRemoteCamerasChanged, false otherwise.</returns>
    bool HasRemoteCamerasChanged { get; }

    /// <summary>
    /// Determines whether a certain device has a certain device capability or not.
    /// </summary>
    /// <param name="deviceCapability">The device capability to be checked for existence.</param>
    /// <returns>true if capability exists, false otherwise.</returns>
    bool HasCapability(DeviceCapability deviceCapability);
  }
}
