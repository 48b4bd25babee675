/*
 * Declares the delegate types that carry device stream data to subscribers, one per stream. Each
 * delegate receives a single object from the matching Streams.Device namespace imported above, and
 * returns nothing. The custom stream is the exception, passing raw bytes instead of a typed
 * object.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    using System;

    using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
    using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
    using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
    using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
    using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
    using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
    using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
    using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
    using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
    using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
    using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
    using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
    using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
    using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

    public delegate void AmbientLightLevelCallback(AmbientLightLevelData data);

    /// <summary>
    /// The payload arrives as an untyped byte array with no decoding, so any format handling is
    /// left to the handler.
    /// </summary>
    public delegate void CustomStreamCallback(Byte[] data);

    /// <summary>
    /// Unlike most callbacks here, this one receives the domain DisplayArea type directly rather
    /// than a Data wrapper.
    /// </summary>
    public delegate void DisplayAreaNotificationCallback(DisplayArea data);

    /// <summary>
    /// Like the display area callback, this receives the DisplayId domain type itself.
    /// </summary>
    public delegate void DisplayIdCallback(DisplayId data);

    public delegate void GazeDataCallback(GazeData data);

    public delegate void HeadPoseCallback(HeadPoseData data);

    public delegate void LowFreqHeadPositionCallback(LowFreqHeadPositionData data);

    public delegate void LowFreqHeadRotationCallback(LowFreqHeadRotationData data);

    public delegate void MultiFaceCallback(MultiFaceData data);

    public delegate void PresenceCallback(PresenceData data);

    /// <summary>
    /// The parameter type is CameraData, not a type named after the secondary camera image stream.
    /// </summary>
    public delegate void SecondaryCameraImageCallback(CameraData data);

    public delegate void UserPositionGuideCallback(UserPositionGuideData data);

    public delegate void UserPresenceCallback(UserPresenceData data);

    public delegate void FaceIdStateCallback(FaceIdStateData data);
    
    public delegate void FacialLandmarks3dCallback(FacialLandmarks3dData data);
}
