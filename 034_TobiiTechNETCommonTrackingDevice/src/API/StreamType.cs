/*
 * Names every stream kind that IStreamManager can subscribe to or report capability for. Each
 * subscription interface reports one of these values through its StreamType property. NotHandled
 * is the final member.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{

    /// <summary>
    /// The values are implicit and numbered from 0 in declaration order, so inserting or reordering
    /// members changes the numbers of every later member wherever they are stored or exchanged as
    /// integers.
    /// </summary>
    public enum StreamType
    {
        GazePoint,
        GazeOrigin,
        EyePositionNormalized,
        UserPresence,
        Presence,
        HeadPose,
        Wearable,
        GazeData,
        DigitalSyncPort,
        DiagnosticsImage,
        UserPositionGuide,
        WearableConsumer,
        WearableAdvanced,
        WearableFoveatedGaze,
        ResponsiveGazePoint,
        FaceIdState,
        Image,
        CleanIr,
        CustomBinary,
        LowFreqHeadRotation,
        LowFreqHeadPosition,
        ImageCollection,
        WearableLimitedImage,
        SecondaryCameraImage,
        MultiFace,
        AmbientLightLevel,
        DataCollection,
        EntrancePupilPosition,
        CameraImage,
        WearableDiagnosticsImage,
        WearableImage,
        FacialLandmarks,
        Peeker,
        AdvancedGaze,
        CombinedAdvancedGaze,
        FilteredCombinedAdvancedGaze,
        NotHandled
    }
}
