/*
 * Builds the object graph behind the public API and owns its lifetime. The constructor fills in a
 * default for each omitted license, timer or virtual camera config dependency. It then creates the
 * device adapter, Windows watchers, virtual camera manager and screen dimming and blur helpers,
 * and passes them all into one FeatureApi. Several objects are shared rather than duplicated: one
 * PowerSettingsWatcher feeds the dimmable screen factory, the BlurManager and FeatureApi, and one
 * ScreenManager serves dimming, blur and FeatureApi. Dispose releases every object the constructor
 * kept in a field, finishing with the FeatureApi.
 */
#nullable enable
using System;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Actions.DimScreen;
using Tobii.Experience.Streaming.Actions.FoveatedPrivacy;
using Tobii.Experience.Streaming.Actions.ImageModifications;
using Tobii.Experience.Streaming.Actions.PrivacyBlur;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Streaming.WindowsAdapter;
using Tobii.Experience.Streaming.WindowsAdapter.Core;
using Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods;
using Tobii.Experience.Streaming.WindowsAdapter.HidInput;
using Tobii.Experience.Streaming.WindowsAdapter.UserSession;
using Tobii.Experience.Streaming.WindowsAdapter.VCamState;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Api
{
    /// <summary>
    /// Callers should dispose it once they stop using Api, because Dispose also disposes the
    /// FeatureApi that Api returns.
    /// </summary>
    public class Context : IContext, IDisposable
    {
        /// <summary>
        /// Kept as its own field so Dispose can release it separately from the StreamEngineApi that
        /// also uses it.
        /// </summary>
        private readonly StreamEngineWrapperFactory  _streamEngineWrapperFactory;
        private readonly StreamEngineApi             _streamEngineApi;
        /// <summary>
        /// Watchers and flags that FeatureApi receives; they are stored here because this class,
        /// not FeatureApi, disposes them.
        /// </summary>
        private readonly SessionWatcher              _sessionWatcher;
        private readonly PowerSettingsWatcher        _powerSettingsWatcher;
        private readonly DisplayRequiredFlag         _displayRequiredFlag;
        private readonly EnvironmentHelper           _environmentHelper;
        private readonly VCamStateWatcher            _vCamStateWatcher;
        private readonly FileSystem _fileSystem;
        private readonly LastInputProvider  _lastInputProvider;
        private readonly FeatureApi                  _api;
        private readonly VCamInterfaceManager        _vCamInterfaceManager;

        private readonly BlurManager _blurManager;
        /// <summary>
        /// Returns the single FeatureApi built in the constructor, so every read yields the same
        /// instance.
        /// </summary>
        public IFeatureApi Api => _api;

        /// <summary>
        /// Null optional arguments are replaced with defaults, except loggerProvider, which is
        /// passed on to FeatureApi as it was given.
        /// </summary>
        public Context(FeatureApiSettings settings, ILicenseProvider licenseProvider = null, ITimerFactory timerFactory = null, ILoggerProvider loggerProvider = null, IVirtualCameraConfigProvider virtualCameraConfigProvider = null)
        {
            if (licenseProvider == null) {
                licenseProvider = new LicenseProvider(null);
            }
            if (timerFactory == null) {
                timerFactory = new DefaultTimerFactory();
            }
            if (virtualCameraConfigProvider == null) {
                virtualCameraConfigProvider = new VirtualCameraConfigProvider();
            }
            _powerSettingsWatcher = new PowerSettingsWatcher(new WinApiPowerManagementWrapper());
            _fileSystem = new FileSystem();
            // Initialises logging only when a provider is given; FeatureApi's constructor calls
            // LoggingService.Init again with the same value.
            if (loggerProvider != null) {
                LoggingService.Init(loggerProvider);
            }

            _streamEngineWrapperFactory = new StreamEngineWrapperFactory(new ThreadCallerFactory());
            // The device streams and command interfaces that FeatureApi reads come from this
            // object, so it must exist before FeatureApi is built.
            _streamEngineApi = new StreamEngineApi(licenseProvider, timerFactory, new UserNameProvider(),
                                                        _streamEngineWrapperFactory, true);
            _sessionWatcher = new SessionWatcher();

            _displayRequiredFlag = new DisplayRequiredFlag();

            _environmentHelper = new EnvironmentHelper(new Ntdll());
            VCamInterfaceWrapper.VCamInterface vcamInterface = new VCamInterfaceWrapper.VCamInterface();
            _vCamStateWatcher = new VCamStateWatcher(new EventWaitHandleWrapper());
            // Combines the config provider, the native virtual camera interface, the state watcher
            // and the environment helper in one manager, which FeatureApi later hands to the
            // virtual camera feature.
            _vCamInterfaceManager = new VCamInterfaceManager(virtualCameraConfigProvider, vcamInterface, _vCamStateWatcher, _environmentHelper);
            var screenManager = new ScreenManager();
            var dimmableScreenFactory = new DimmableScreenFactory(_powerSettingsWatcher, new WmiBrightnessHandler());
            // Dimming reaches the screens through DimmableScreensManager, which pairs the shared
            // ScreenManager with the brightness-capable screen factory.
            var screenDimmerFactory = new DefaultScreenDimmerFactory(timerFactory, new DimmableScreensManager(screenManager, dimmableScreenFactory));

            // BlurManager receives only the TimeProvider of the timer factory rather than the
            // factory itself.
            _blurManager = new BlurManager(screenManager, timerFactory.TimeProvider, new DefaultBlurScreenFactory(),
                                          _powerSettingsWatcher);
            _lastInputProvider = new LastInputProvider();
            // FeatureApi copies settings into new settings objects, so replacing a sub-settings
            // object on the caller's instance afterwards has no effect on the features.
            _api = new FeatureApi(settings, _streamEngineApi.DeviceStreams, _streamEngineApi.CommandInterfaces,
                                  new NullLowPowerSensor(), _sessionWatcher, _powerSettingsWatcher,
                                  new LastInputProvider(), _displayRequiredFlag, _environmentHelper,
                                  new WindowsLocker(new User32()), screenDimmerFactory, _blurManager, timerFactory, loggerProvider,
                                  new VirtualStreamFactory(
                                      new CameraImageFactory(_fileSystem), _lastInputProvider, timerFactory),
                                  new ImageModification(), _vCamInterfaceManager, screenManager, new AvatarHost(new CommunicationApiFactory(), new AvatarProcessLocator(), new AvatarProcessRunner()));
        }

        /// <summary>
        /// Disposes the fields in declaration order, with the FeatureApi and the features it
        /// created disposed last.
        /// </summary>
        public void Dispose()
        {
            _streamEngineWrapperFactory.Dispose();
            _streamEngineApi.Dispose();
            _sessionWatcher.Dispose();
            _powerSettingsWatcher.Dispose();
            _displayRequiredFlag.Dispose();
            _vCamInterfaceManager.Dispose();
            _vCamStateWatcher.Dispose();
            _blurManager.Dispose();
            _api.Dispose();
            
        }
    }
}
