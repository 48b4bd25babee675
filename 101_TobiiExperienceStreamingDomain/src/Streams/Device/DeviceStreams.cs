/*
 * Entry point to the device's data streams. IDeviceStreams exposes one typed stream per sensor
 * output, and each stream pairs a Publisher with an availability value and an
 * AvailabilityPublisher. ILowPowerSensorStreams exposes the low-power variants. Consumers attach
 * an IReceiver to a stream's Publisher and can watch its availability to learn when it can
 * deliver. FaceIdState is the only stream typed as IReadinessStream, so it also reports readiness.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Experience.Streaming.Domain.Streams.Device.CameraSetChanged;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;


namespace Tobii.Experience.Streaming.Domain.Streams.Device
{
    /// <summary>
    /// Generic validity flag; Invalid is zero, so an uninitialized value reads as Invalid.
    /// </summary>
    public enum Validity { Invalid, Valid }

    public interface IDeviceStreams
    {
        IAvailabilityStream<AmbientLightLevelData> AmbientLightLevel { get; }
        IAvailabilityStream<GazeData> Gaze { get; }
        IAvailabilityStream<PresenceData> Presence { get; }
        IAvailabilityStream<UserPresenceData> UserPresence { get; }
        IReadinessStream<FaceIdStateData> FaceIdState { get; }
        IAvailabilityStream<HeadPoseData> HeadPose { get; }
        IAvailabilityStream<LowFreqHeadRotationData> LowFreqHeadRotation { get; }
        IAvailabilityStream<LowFreqHeadPositionData> LowFreqHeadPosition { get; }
        IAvailabilityStream<MultiFaceData> MultiFace { get; }
        IAvailabilityStream<UserPositionGuideData> UserPositionGuide { get; }
        IAvailabilityStream<CameraData> SecondaryCameraImage { get; }
        /// <summary>
        /// DisplayArea and DisplayId are qualified because each type has the same name as its
        /// namespace, and the bare name would resolve to the namespace.
        /// </summary>
        IAvailabilityStream<DisplayArea.DisplayArea> DisplayArea { get; }
        IAvailabilityStream<DisplayId.DisplayId> DisplayId { get; }
        IAvailabilityStream<FacialLandmarks3dData> FacialLandmarks3d { get; }

        IAvailabilityStream<CameraSetChangedData> CameraSetChanged { get; }

        /// <summary>
        /// Unlike the fixed streams, a custom stream is looked up by numeric id on each call and
        /// carries raw bytes that the caller must parse.
        /// </summary>
        IAvailabilityStream<byte[]> CustomStream(uint customStreamId);
    }

    /// <summary>
    /// Low-power versions of several device streams; they reuse the same message types except
    /// LowPowerPresenceData.
    /// </summary>
    public interface ILowPowerSensorStreams
    {
        IAvailabilityStream<LowPowerPresenceData> LowPowerPresence { get; }
        IAvailabilityStream<UserPresenceData> LowPowerUserPresence { get; }
        IAvailabilityStream<AmbientLightLevelData> LowPowerAmbientLightLevel { get; }
        IAvailabilityStream<MultiFaceData> LowPowerMultiFace { get; }
        IAvailabilityStream<HeadPoseData> LowPowerHeadPose { get; }
    }
}
