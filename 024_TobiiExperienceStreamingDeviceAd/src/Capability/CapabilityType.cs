/*
 * Lists the capabilities this adapter reports, each tagged with a CapabilityDescription whose
 * StateDevice names the DeviceCapability member of the same name; NotHandled is the one member
 * without such a pairing. Both enums are numbered implicitly in declaration order and their orders
 * split after FaceType, so an integer cast between them maps many members to a different
 * capability; only the attribute pairing links them by meaning.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Capability
{
  /// <summary>
  /// Values run from 0 to 29 in declaration order, and inserting a member shifts the value of every
  /// member after it.
  /// </summary>
  public enum CapabilityType
  {
    /// <summary>
    /// The paired DeviceCapability member is documented there as a legacy capability; both enums
    /// give it the value 0.
    /// </summary>
    [CapabilityDescription(Description = "Capability to read the current display area.",
      StateDevice = DeviceCapability.DisplayAreaWritable)]
    DisplayAreaWritable,

    /// <summary>
    /// Value 1 in both enums, and DeviceCapability.Calibration is an alias with that same value.
    /// </summary>
    [CapabilityDescription(Description = "Capability to perform 2-dimensional eye tracker calibration.",
      StateDevice = DeviceCapability.Calibration2D)]
    Calibration2D,

    /// <summary>
    /// Value 2 in both enums; its paired member is also documented as legacy.
    /// </summary>
    [CapabilityDescription(Description = "Capability to perform 3-dimensional eye tracker calibration.",
      StateDevice = DeviceCapability.Calibration3D)]
    Calibration3D,

    /// <summary>
    /// Value 3 in both enums; the paired capability is marked deprecated.
    /// </summary>
    [CapabilityDescription(Description = "Capability to read and write configurations to the tracker.",
      StateDevice = DeviceCapability.PersistentStorage)]
    PersistentStorage,

    [CapabilityDescription(Description = "Capability to perform calibration for both eyes separately.",
      StateDevice = DeviceCapability.CalibrationPerEye)]
    CalibrationPerEye,

    [CapabilityDescription(Description = "Capability to stream combined 3D gaze data.",
      StateDevice = DeviceCapability.CompoundStreamWearable3DGazeCombined)]
    CompoundStreamWearable3DGazeCombined,

    /// <summary>
    /// Value 6 in both enums and the last member whose position agrees before the two orders split;
    /// its paired capability is marked deprecated.
    /// </summary>
    [CapabilityDescription(Description = "Capability to manage per-user configurations (face type).",
      StateDevice = DeviceCapability.FaceType)]
    FaceType,

    /// <summary>
    /// Value 7 here but 19 in DeviceCapability, where it follows the wearable stream members; from
    /// here through CompoundStreamWearableIncreaseEyeRelief the two numberings differ.
    /// </summary>
    [CapabilityDescription(Description = "Capability to be notified about eyeball center events.",
       StateDevice = DeviceCapability.EyeballCenter)]
    EyeballCenter,

    [CapabilityDescription(Description = "Capability to be retrieve diagnostics images on demand.",
       StateDevice = DeviceCapability.DiagnosticImagesRetrieve)]
    DiagnosticImagesRetrieve,

    [CapabilityDescription(Description = "Capability to wake and start the device.",
      StateDevice = DeviceCapability.RemoteWake)]
    RemoteWake,

    [CapabilityDescription(Description = "Capability to modify the actions performed when on power events.",
      StateDevice = DeviceCapability.PowerSave)]
    PowerSave,

    /// <summary>
    /// Value 11 here; the paired FaceId member is 23, the same value as the alias
    /// DeviceCapability.FaceIdEnroll.
    /// </summary>
    [CapabilityDescription(Description = "Capability to subscribe to face identification state and perform enrollment.",
      StateDevice = DeviceCapability.FaceId)]
    FaceId,

    [CapabilityDescription(Description = "Capability to retrieve device and client logs.",
       StateDevice = DeviceCapability.LogsRetrieve)]
    LogsRetrieve,

    /// <summary>
    /// Value 13 here and 7 in DeviceCapability; casting 13 to DeviceCapability gives
    /// CompoundStreamWearable3DGazePerEye instead.
    /// </summary>
    [CapabilityDescription(Description = "Capability to stream user position guide data in normalized space.",
      StateDevice = DeviceCapability.CompoundStreamUserPositionGuideXY)]
    CompoundStreamUserPositionGuideXY,

    [CapabilityDescription(Description = "Capability to stream user position guide data in millimeters space.",
      StateDevice = DeviceCapability.CompoundStreamUserPositionGuideZ)]
    CompoundStreamUserPositionGuideZ,

    [CapabilityDescription(Description = "Capability to stream low quality cropped images.",
      StateDevice = DeviceCapability.CompoundStreamWearableLimitedImage)]
    CompoundStreamWearableLimitedImage,

    [CapabilityDescription(Description = "Capability to stream end-to-end pixel-to-pupil diameter data.",
      StateDevice = DeviceCapability.CompoundStreamWearablePupilDiameter)]
    CompoundStreamWearablePupilDiameter,
    [CapabilityDescription(Description = "Capability to stream pupil position data.",
      StateDevice = DeviceCapability.CompoundStreamWearablePupilPosition)]
    CompoundStreamWearablePupilPosition,
    [CapabilityDescription(Description = "Capability to stream eye opening data.",
      StateDevice = DeviceCapability.CompoundStreamWearableEyeOpenness)]
    CompoundStreamWearableEyeOpenness,
    [CapabilityDescription(Description = "Capability to stream 3D gaze data per eye (with separate origin and direction).",
      StateDevice = DeviceCapability.CompoundStreamWearable3DGazePerEye)]
    CompoundStreamWearable3DGazePerEye,
    [CapabilityDescription(Description = "Capability to stream user position guide data in normalized space for wearable headsets.",
      StateDevice = DeviceCapability.CompoundStreamWearableUserPositionGuideXY)]
    CompoundStreamWearableUserPositionGuideXY,
    [CapabilityDescription(Description = "Capability to stream leye, reye, gaze ray coordinate system",
      StateDevice = DeviceCapability.CompoundStreamWearableTrackingImprovements)]
    CompoundStreamWearableTrackingImprovements,
    [CapabilityDescription(Description = "Capability measure distance from eyes to intersected element in scene.",
      StateDevice = DeviceCapability.CompoundStreamWearableConvergenceDistance)]
    CompoundStreamWearableConvergenceDistance,
    [CapabilityDescription(Description = "Capability to stream warnings and faults for user positioning stream on HMD.",
      StateDevice = DeviceCapability.CompoundStreamWearableImproveUserPositionHMD)]
    CompoundStreamWearableImproveUserPositionHMD,
    /// <summary>
    /// Value 24 here against 18 in DeviceCapability; from the next member on the two enums agree
    /// again.
    /// </summary>
    [CapabilityDescription(Description = "Capability to stream warnings and faults if too close to device.",
      StateDevice = DeviceCapability.CompoundStreamWearableIncreaseEyeRelief)]
    CompoundStreamWearableIncreaseEyeRelief,

    /// <summary>
    /// Value 25 in both enums, as Faults, Warnings and AmbientLightLevel are 26 to 28 in both.
    /// </summary>
    [CapabilityDescription(Description = "Capability to detect and stream faults and warnings when user is out of presence.",
       StateDevice = DeviceCapability.Presence)]
    Presence,
    [CapabilityDescription(Description = "Capability to detect and stream runtime faults encountered by the embedded software.",
       StateDevice = DeviceCapability.Faults)]
    Faults,
    [CapabilityDescription(Description = "Capability to detect and stream runtime warnings encountered by the embedded software.",
       StateDevice = DeviceCapability.Warnings)]
    Warnings,
    [CapabilityDescription(Description = "Capability to get an estimate of illumination level in the environment in which device is being used.",
       StateDevice = DeviceCapability.AmbientLightLevel)]
    AmbientLightLevel,

    /// <summary>
    /// Value 29, which in DeviceCapability is GazePoint; DeviceCapability members from GazePoint
    /// onward have no counterpart in this enum.
    /// </summary>
    [CapabilityDescription(Description = "No capability found.")]
    NotHandled
  }
}
