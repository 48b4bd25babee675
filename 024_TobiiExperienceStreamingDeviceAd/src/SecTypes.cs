// The device adapter's own names for the stream library's enumerations (mapped in
// Device/Extensions/StreamEngineExtensions.cs).
namespace Tobii.Experience.Streaming.DeviceAdapter
{
    /// <summary>
    /// Capabilities of the stream library's public interface.
    /// </summary>
    public enum SEC_CapabilityType
    {
        Calibration2D,
        Calibration3D,
        CalibrationPerEye,
        CompoundStreamUserPositionGuideXY,
        CompoundStreamUserPositionGuideZ,
        CompoundStreamWearable3DGazeCombined,
        CompoundStreamWearable3DGazePerEye,
        CompoundStreamWearableConvergenceDistance,
        CompoundStreamWearableEyeOpenness,
        CompoundStreamWearableImproveUserPositionHMD,
        CompoundStreamWearableIncreaseEyeRelief,
        CompoundStreamWearableLimitedImage,
        CompoundStreamWearablePupilDiameter,
        CompoundStreamWearablePupilPosition,
        CompoundStreamWearableTrackingImprovements,
        CompoundStreamWearableUserPositionGuideXY,
        DisplayAreaWritable,
        FaceType,
        PersistentStorage
    }

    /// <summary>
    /// What the application may do with the data it gets: only use it as it streams, or also store or transfer it.
    /// </summary>
    public enum SEC_FieldOfUse
    {
        NoStoreOrTransfer,
        StoreOrTransfer
    }

    /// <summary>
    /// Capabilities of the stream library's internal and partner interfaces.
    /// </summary>
    public enum SEC_InternalCapabilityType
    {
        AmbientLightLevel,
        DiagnosticImagesRetrieve,
        EyeballCenter,
        FaceId,
        FacialLandmarks,
        Faults,
        LogsRetrieve,
        PowerSave,
        Presence,
        RemoteCamera,
        RemoteCameraListener,
        RemoteWake,
        Warnings
    }

    /// <summary>
    /// Streams of the stream library's internal and partner interfaces.
    /// </summary>
    public enum SEC_InternalStreamType
    {
        CameraImage,
        CleanIr,
        CustomBinary,
        DataCollection,
        EntrancePupilPosition,
        FacialLandmarks3d,
        Image,
        ImageCollection,
        LowFreqHeadPosition,
        LowFreqHeadRotation,
        MultiFace,
        SecondaryCameraImage,
        WearableDiagnosticsImage,
        WearableImage,
        WearableLimitedImage
    }

    /// <summary>
    /// Outcome of validating one licence key when a device is opened.
    /// </summary>
    public enum SEC_LicenseValidationResult
    {
        Ok,
        Expired,
        InvalidApplicationSignature,
        InvalidModel,
        InvalidPlatformType,
        InvalidProcessName,
        InvalidSerialNumber,
        NonsignedApplication,
        Premature,
        Revoked,
        Tampered
    }

    /// <summary>
    /// Severity of a stream library log message.
    /// </summary>
    public enum SEC_LogLevel
    {
        Error,
        Warning,
        Info,
        Debug,
        Trace
    }

    /// <summary>
    /// Streams of the stream library's public interface.
    /// </summary>
    public enum SEC_StreamType
    {
        DiagnosticsImage,
        DigitalSyncPort,
        EyePositionNormalized,
        GazeData,
        GazeOrigin,
        GazePoint,
        HeadPose,
        ResponsiveGazePoint,
        UserPositionGuide,
        UserPresence,
        WearableAdvanced,
        WearableConsumer,
        WearableFoveatedGaze
    }
}
