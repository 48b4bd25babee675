/*
 * Assembles the dim, privacy, virtual camera and foveated privacy features from injected device
 * streams and Windows services. Each feature is wrapped in a Lazy, so it is built only on first
 * access through its property. The proxy streams for head position, head rotation and ambient
 * light are also lazy, so whichever Create method first reads one of them creates it. Settings are
 * copied into new settings objects at construction, and every feature reads that private copy.
 * Dispose releases only the features that were actually created.
 */
#nullable enable
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Streams.Windows.MonitorDisplayState;
using Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Api
{
    /// <summary>
    /// Lazy&lt;T&gt; built from a factory delegate uses the default ExecutionAndPublication mode,
    /// so concurrent first reads of a feature still produce a single instance.
    /// </summary>
    internal class FeatureApi: IInternalFeatureApi, IDisposable
    {
        private readonly ILastInputProvider       _lastInputProvider;
        private readonly ITimerFactory            _timerFactory;
        private readonly IVirtualStreamFactory    _virtualStreamFactory;
        private readonly IImageModification       _imageModification;
        private readonly IVCamInterfaceManager    _vCamInterfaceManager;
        
        private readonly IScreenManager _screenManager;

        private readonly IAvatarHost _avatarHost;
        private readonly IDisplayRequiredFlag         _displayRequiredFlag;
        private readonly IEnvironmentHelper           _environmentHelper;
        private readonly ILockWindows                 _lockWindows;
        private readonly IScreenDimmerFactory         _screenDimmerFactory;
        /// <summary>
        /// Created here from the session watcher, so the dim and privacy features share one user
        /// session stream per FeatureApi.
        /// </summary>
        private readonly UserSessionStream            _userSession;
        /// <summary>
        /// Private copy of the caller's settings; each Create method reads its feature's section
        /// from here.
        /// </summary>
        private readonly FeatureApiSettings           _settings;
        private readonly IPrivacyBlurManager          _blurWindowsManager;
        private readonly ICommandInterfaces _commandInterfaces;
        private readonly IDeviceStreams                        _deviceStreams;
        /// <summary>
        /// Low-power counterparts of the device streams; the head pose and ambient light proxies
        /// and the dim feature's presence input read from them.
        /// </summary>
        private readonly ILowPowerSensorStreams       _lowPowerSensorStreams;

        private readonly Lazy<IDimFeature>             _dimFeature;
        private readonly Lazy<IPrivacyFeature>         _privacyFeature;
        private readonly Lazy<IVirtualCameraFeature>   _virtualCameraFeature;
        private readonly Lazy<IFoveatedPrivacyFeature> _foveatedPrivacyFeature;
        /// <summary>
        /// Created here from the power settings watcher; only the dim feature consumes it.
        /// </summary>
        private readonly MonitorDisplayStateStream    _monitorState;
        /// <summary>
        /// Shared proxy streams: later readers of .Value reuse the instance the first reader
        /// created.
        /// </summary>
        private readonly Lazy<IAvailabilityStream<HeadPositionData>>      _headPositionProxyStream;
        private readonly Lazy<IAvailabilityStream<HeadRotationData>>      _headRotationProxyStream;
        private readonly Lazy<IAvailabilityStream<AmbientLightLevelData>> _ambientLightLevelProxyStream;

        /// <summary>
        /// Reading any of these four properties runs the matching Create method only the first time
        /// and returns the cached feature afterwards.
        /// </summary>
        public IDimFeature             DimFeature             => _dimFeature.Value;
        public IPrivacyFeature         PrivacyFeature         => _privacyFeature.Value;
        public IVirtualCameraFeature VirtualCameraFeature => _virtualCameraFeature.Value;
        public IFoveatedPrivacyFeature FoveatedPrivacyFeature => _foveatedPrivacyFeature.Value;
        /// <summary>
        /// A direct pass-through to the command interfaces, neither lazy nor disposed here.
        /// </summary>
        public Domain.CommandInterfaces.FaceIdEnrollment.IFaceIdEnrollmentHandler FaceIdEnrollmentHandler => _commandInterfaces.FaceIdEnrollmentHandler;
        

        public FeatureApi(FeatureApiSettings settings, 
                          IDeviceStreams deviceStreams,
                          ICommandInterfaces commandInterfaces,
                          ILowPowerSensorStreams lowPowerSensorStreams,
                          ISessionWatcher sessionWatcher, 
                          IPowerSettingsWatcher powerSettingsWatcher,
                          ILastInputProvider lastInputProvider,
                          IDisplayRequiredFlag displayRequiredFlag, 
                          IEnvironmentHelper environmentHelper,
                          ILockWindows lockWindows,
                          IScreenDimmerFactory screenDimmerFactory, 
                          IPrivacyBlurManager blurWindowsManager,
                          ITimerFactory timerFactory, 
                          ILoggerProvider loggerProvider,
                          IVirtualStreamFactory virtualStreamFactory,
                          IImageModification imageModification,
                          IVCamInterfaceManager vCamInterfaceManager,
                          IScreenManager screenManager,
                          IAvatarHost avatarHost)
        {
            _userSession            = new UserSessionStream(sessionWatcher);
            _monitorState = new MonitorDisplayStateStream(powerSettingsWatcher);
            _settings               = new FeatureApiSettings(settings);
            _deviceStreams          = deviceStreams;
            _commandInterfaces     = commandInterfaces;
            _lowPowerSensorStreams  = lowPowerSensorStreams;
            _lastInputProvider      = lastInputProvider;
            _displayRequiredFlag    = displayRequiredFlag;
            _environmentHelper      = environmentHelper;
            _lockWindows            = lockWindows;
            _screenDimmerFactory    = screenDimmerFactory;
            _blurWindowsManager     = blurWindowsManager;
            _timerFactory           = timerFactory;
            _virtualStreamFactory  = virtualStreamFactory;
            _imageModification = imageModification;
            _vCamInterfaceManager = vCamInterfaceManager;
            _screenManager = screenManager;
            _avatarHost            = avatarHost;

            // Runs on every construction with whatever provider was passed in, after any
            // initialisation the caller already did.
            LoggingService.Init(loggerProvider);

            // Only the factory delegates are stored here; nothing is constructed until a Value is
            // read.
            _dimFeature             = new Lazy<IDimFeature>(CreateDimFeature);
            _privacyFeature         = new Lazy<IPrivacyFeature>(CreatePrivacyFeature);
            _virtualCameraFeature = new Lazy<IVirtualCameraFeature>(CreateVirtualCameraFeature);
            _foveatedPrivacyFeature = new Lazy<IFoveatedPrivacyFeature>(CreateFoveatedPrivacyFeature);
            _headPositionProxyStream =  new Lazy<IAvailabilityStream<HeadPositionData>>(CreateHeadPositionProxyStream);
            _headRotationProxyStream = new Lazy<IAvailabilityStream<HeadRotationData>>(CreateHeadRotationProxyStream);
            _ambientLightLevelProxyStream = new Lazy<IAvailabilityStream<AmbientLightLevelData>>(CreateAmbientLightLevelProxyStream);
        }

        /// <summary>
        /// Combines the low-power head pose, the low-frequency head position and the full head pose
        /// from the device, with two separate DirectInvocationExecutor instances rather than one
        /// shared one.
        /// </summary>
        private IAvailabilityStream<HeadPositionData> CreateHeadPositionProxyStream()
        {
            return new HeadPositionProxyStream(_lowPowerSensorStreams.LowPowerHeadPose, _deviceStreams.LowFreqHeadPosition, _deviceStreams.HeadPose, new DirectInvocationExecutor(), new DirectInvocationExecutor());
        }

        /// <summary>
        /// Pairs the low-power ambient light stream with the device's ambient light stream in the
        /// same two-executor pattern as the head proxies.
        /// </summary>
        private IAvailabilityStream<AmbientLightLevelData> CreateAmbientLightLevelProxyStream()
        {
            return new AmbientLightLevelProxyStream(_lowPowerSensorStreams.LowPowerAmbientLightLevel, _deviceStreams.AmbientLightLevel, new DirectInvocationExecutor(), new DirectInvocationExecutor());
        }

        /// <summary>
        /// Draws on the secondary camera image, both presence streams, the device's own ambient
        /// light stream (not the proxy), facial landmarks and multi-face data, plus the virtual
        /// camera manager and avatar host.
        /// </summary>
        private IVirtualCameraFeature CreateVirtualCameraFeature()
        {
            var settings  = _settings.VirtualCameraSettings;
            return new VirtualCameraFeature(settings, _deviceStreams.SecondaryCameraImage, _deviceStreams.UserPresence,
                                            _deviceStreams.Presence, _deviceStreams.AmbientLightLevel, _deviceStreams.FacialLandmarks3d, _deviceStreams.MultiFace,
                                            _virtualStreamFactory, _timerFactory, _imageModification, _vCamInterfaceManager, _avatarHost,
                                            _environmentHelper);
        }

        /// <summary>
        /// Reading .Value on both head proxies here creates them if no earlier call did.
        /// </summary>
        private DisplayAttentionStream CreateDisplayAttentionStream()
        {
            return new DisplayAttentionStream(_headPositionProxyStream.Value,
                                              _headRotationProxyStream.Value,
                                              _deviceStreams.DisplayId,
                                              _timerFactory, new DirectionAlgorithmFactory(), _screenManager, new DirectInvocationExecutor(), new DirectInvocationExecutor());
        }

        /// <summary>
        /// Same inputs and pattern as the head position proxy, but it takes the low-frequency head
        /// rotation stream instead.
        /// </summary>
        private HeadRotationProxyStream CreateHeadRotationProxyStream()
        {
            return new HeadRotationProxyStream(_lowPowerSensorStreams.LowPowerHeadPose, _deviceStreams.LowFreqHeadRotation, _deviceStreams.HeadPose, new DirectInvocationExecutor(), new DirectInvocationExecutor());
        }

        /// <summary>
        /// Reading the ambient light proxy's Value here creates that proxy on the first dim feature
        /// access; presence comes from the device's two presence streams plus the low-power
        /// presence stream.
        /// </summary>
        private DimScreenFeature  CreateDimFeature()
        {
            DimFeatureSettings  settings  = _settings.DimFeatureSettings;
            return new DimScreenFeature(settings, _lastInputProvider, _userSession, _monitorState, 
                                        _deviceStreams.UserPresence, _deviceStreams.Presence, _lowPowerSensorStreams.LowPowerPresence,
                                        _ambientLightLevelProxyStream.Value, _screenDimmerFactory, _displayRequiredFlag, _timerFactory);
        }

        /// <summary>
        /// Unlike the dim feature, it reads the raw device ambient light stream; it also takes
        /// FaceIdState, the blur manager and the Windows locker.
        /// </summary>
        private IPrivacyFeature CreatePrivacyFeature()
        {
            PrivacyFeatureSettings  settings  = _settings.PrivacyFeatureSettings;
            return new PrivacyFeature(settings, _lastInputProvider, _userSession, 
                                      _deviceStreams.UserPresence, _deviceStreams.Presence, _deviceStreams.AmbientLightLevel, _deviceStreams.FaceIdState,
                                      _displayRequiredFlag, _blurWindowsManager, _screenManager, _lockWindows, _timerFactory);
        }

        /// <summary>
        /// Uses gaze and display id together with the screen manager; a new FoveatedScreenFactory
        /// is made for each creation.
        /// </summary>
        private IFoveatedPrivacyFeature CreateFoveatedPrivacyFeature()
        {
            FoveatedPrivacyFeatureSettings settings = _settings.FoveatedPrivacyFeatureSettings;
            return new FoveatedPrivacyFeature(settings, _deviceStreams.Gaze, _deviceStreams.DisplayId, _screenManager, new Actions.FoveatedPrivacy.FoveatedScreenFactory());
        }

        /// <summary>
        /// Checking IsValueCreated avoids constructing a feature only to dispose it; features never
        /// accessed are skipped.
        /// </summary>
        public void Dispose()
        {
            if (_dimFeature.IsValueCreated)
            {
                _dimFeature.Value.Dispose();
            }
            if (_privacyFeature.IsValueCreated)
            {
                _privacyFeature.Value.Dispose();
            }
            if (_virtualCameraFeature.IsValueCreated)
            {
                _virtualCameraFeature.Value.Dispose();
            }
            if (_foveatedPrivacyFeature.IsValueCreated)
            {
                _foveatedPrivacyFeature.Value.Dispose();
            }
        }
    }
}
