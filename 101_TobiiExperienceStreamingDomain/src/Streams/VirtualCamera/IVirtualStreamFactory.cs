using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.AvatarCommunication.Host;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;

/// <summary>
/// Builds the stages of the virtual camera pipeline: camera source, avatar, privacy, attention
/// and resize.
/// </summary>
public interface IVirtualStreamFactory
{
    IAvailabilityStream<VirtualCameraData> CreateVirtualCameraStream(
        IAvailabilityStream<CameraData> secondaryCameraStream,
        IAvailabilityStream<CameraData> avatarCameraStream,
        ISettingsStream<VirtualCameraSettings> settingsStream,
        IExecutor executor,
        IExecutor availabilityExecutor,
        IExecutor settingsExecutor);

    IAvatarCameraStream CreateAvatarCameraStream(IAvailabilityStream<FacialLandmarks3dData> facialLandmarks3dStream,
        IAvatarHost avatarHost,
        IExecutor executor, IExecutor availabilityExecutor, ISettingsStream<AvatarSettings> settingsStream);

    IAvailabilityStream<VirtualCameraData> CreatePrivacyCameraStream(IAvailabilityStream<VirtualCameraData> cameraStream,
        IAvailabilityStream<PresenceData> presenceStream,
        IAvailabilityStream<UserPresenceData> userPresenceStream,
        IAvailabilityStream<AmbientLightLevelData> ambientLightLevelStream,
        ISettingsStream<VirtualCameraPrivacyScreenSettings> settingsStream,
        ISettingsStream<HidStatusStreamSettings> hidStatusStreamSettings,
        IExecutor executor,
        IExecutor availabilityExecutor,
        IExecutor settingsExecutor,
        IExecutor presenceExecutor,
        IExecutor presenceAvailabilityExecutor,
        IExecutor aggregatedPresenceExecutor,
        IExecutor aggregatedPresenceAvailabilityExecutor,
        IExecutor ambientLightLevelExecutor,
        IImageModification imageModification);

    IAvailabilityStream<VirtualCameraData> CreateAttentionCameraStream(IAvailabilityStream<UserPresenceData> userPresenceStream,
        IAvailabilityStream<VirtualCameraData> cameraStream,
        IAvailabilityStream<MultiFaceData> multiFaceStream,
        ISettingsStream<AttentionHighlightSettings> settingsStream,
        IImageModification imageModification,
        ITimerFactory timerFactory,
        IExecutor executor,
        IExecutor availabilityExecutor,
        IExecutor settingsExecutor);

    IAvailabilityStream<VirtualCameraData> CreateResizeStream(IAvailabilityStream<VirtualCameraData> cameraStream,
        IImageModification imageModification);
}
