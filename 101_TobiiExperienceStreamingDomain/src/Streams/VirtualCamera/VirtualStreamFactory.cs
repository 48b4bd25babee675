/*
 * Builds the virtual camera stream objects, combining the caller's streams and executors with
 * three services received in the constructor: a camera image factory, a last-input provider and a
 * timer factory. For the privacy stream it also builds a chain that aggregates presence, user
 * presence, ambient light and HID input. Each call creates new instances.
 */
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

internal class VirtualStreamFactory : IVirtualStreamFactory
{
    /// <summary>
    /// Given to both the avatar and the privacy camera streams.
    /// </summary>
    private readonly ICameraImageFactory _cameraImageFactory;
    /// <summary>
    /// Used only to build the HID stream inside the aggregated presence chain.
    /// </summary>
    private readonly ILastInputProvider _lastInputProvider;
    /// <summary>
    /// Shared by the privacy camera stream and its HID stream; the attention stream uses the timer
    /// factory passed to its own method instead.
    /// </summary>
    private readonly ITimerFactory _timerFactory;

    public VirtualStreamFactory(
        ICameraImageFactory cameraImageFactory,
        ILastInputProvider latsInputProvider,
        ITimerFactory timerFactory)
    {
        _cameraImageFactory = cameraImageFactory;
        _lastInputProvider = latsInputProvider;
        _timerFactory = timerFactory;
    }

    /// <summary>
    /// In VirtualCameraStream, executor runs frame handling, availabilityExecutor runs source
    /// availability changes and settingsExecutor runs settings messages.
    /// </summary>
    public IAvailabilityStream<VirtualCameraData> CreateVirtualCameraStream(
        IAvailabilityStream<CameraData> secondaryCameraStream,
        IAvailabilityStream<CameraData> avatarCameraStream,
        ISettingsStream<VirtualCameraSettings> settingsStream,
        IExecutor executor,
        IExecutor availabilityExecutor,
        IExecutor settingsExecutor)
    {
        return new VirtualCameraStream(secondaryCameraStream, avatarCameraStream, settingsStream, executor,
            availabilityExecutor, settingsExecutor);
    }

    /// <summary>
    /// Adds the shared camera image factory to the caller's landmark stream, avatar host, executors
    /// and avatar settings.
    /// </summary>
    public IAvatarCameraStream CreateAvatarCameraStream(IAvailabilityStream<FacialLandmarks3dData> facialLandmarks3dStream,
        IAvatarHost avatarHost,
        IExecutor executor, IExecutor availabilityExecutor, ISettingsStream<AvatarSettings> settingsStream)
    {
        return new AvatarCameraStream(facialLandmarks3dStream, _cameraImageFactory, avatarHost,
            executor, availabilityExecutor, settingsStream);
    }

    /// <summary>
    /// Wraps an existing camera stream. The presence-related streams and executors feed only the
    /// aggregated presence chain, while executor, availabilityExecutor and settingsExecutor go to
    /// the privacy stream itself.
    /// </summary>
    public IAvailabilityStream<VirtualCameraData> CreatePrivacyCameraStream(IAvailabilityStream<VirtualCameraData> cameraStream,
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
        IImageModification imageModification)
    {
        // A new aggregated presence chain, including its own HID stream, is built for every
        // privacy stream created.
        var aggregatedPresenceStream = CreateAggregatedPresence(
            presenceStream,
            userPresenceStream,
            ambientLightLevelStream,
            hidStatusStreamSettings,
            presenceExecutor,
            presenceAvailabilityExecutor,
            aggregatedPresenceExecutor,
            aggregatedPresenceAvailabilityExecutor,
            ambientLightLevelExecutor);

        // Also receives the shared camera image factory and timer factory, plus the caller's image
        // modification.
        return new PrivacyCameraStream(cameraStream,
            aggregatedPresenceStream,
            settingsStream,
            executor,
            availabilityExecutor,
            settingsExecutor,
            _cameraImageFactory,
            _timerFactory,
            imageModification);
    }

    /// <summary>
    /// Unlike the privacy stream, this one uses the timerFactory argument rather than the factory's
    /// own timer factory.
    /// </summary>
    public IAvailabilityStream<VirtualCameraData> CreateAttentionCameraStream(IAvailabilityStream<UserPresenceData> userPresenceStream,
        IAvailabilityStream<VirtualCameraData> cameraStream,
        IAvailabilityStream<MultiFaceData> multiFaceStream,
        ISettingsStream<AttentionHighlightSettings> settingsStream,
        IImageModification imageModification,
        ITimerFactory timerFactory,
        IExecutor executor,
        IExecutor availabilityExecutor,
        IExecutor settingsExecutor)
    {
        return new AttentionCameraStream(userPresenceStream, cameraStream, multiFaceStream,
            settingsStream, imageModification, timerFactory, executor, availabilityExecutor, settingsExecutor);
    }

    /// <summary>
    /// Wraps a camera stream with the given image modification, with no executors of its own.
    /// </summary>
    public IAvailabilityStream<VirtualCameraData> CreateResizeStream(IAvailabilityStream<VirtualCameraData> cameraStream,
        IImageModification imageModification)
    {
        return new ResizeStream(cameraStream, imageModification);
    }

    /// <summary>
    /// Chains three stages: a HID stream from the HID settings and last input, a proxy that
    /// combines presence and user presence, and an aggregated stream that merges the proxy, the HID
    /// stream and ambient light.
    /// </summary>
    private IAvailabilityStream<AggregatedPresenceData> CreateAggregatedPresence(
        IAvailabilityStream<PresenceData> presenceStream,
        IAvailabilityStream<UserPresenceData> userPresenceStream,
        IAvailabilityStream<AmbientLightLevelData> ambientLightLevelStream,
        ISettingsStream<HidStatusStreamSettings> hidStatusSettings,
        IExecutor presenceExecutor,
        IExecutor presenceAvailabilityExecutor,
        IExecutor aggregatedPresenceExecutor,
        IExecutor aggregatedPresenceAvailabilityExecutor,
        IExecutor ambientLightLevelExecutor)
    {
        var hidStream = new HidStream(hidStatusSettings, _lastInputProvider, _timerFactory);
        var presenceProxyStream = new PresenceProxyStream(presenceStream, userPresenceStream,
            presenceExecutor, presenceAvailabilityExecutor);
        // presenceExecutor and presenceAvailabilityExecutor go to the proxy; the other three
        // executors go to the aggregated stream.
        return new AggregatedPresenceStream(presenceProxyStream,
            hidStream,
            ambientLightLevelStream, 
            aggregatedPresenceExecutor,
            ambientLightLevelExecutor, 
            aggregatedPresenceAvailabilityExecutor);
    }
}
