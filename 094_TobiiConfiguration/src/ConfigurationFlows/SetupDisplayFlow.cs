/*
 * Runs the monitor-mapping step. Run loads the display setup configuration and checks the tracker
 * url. It then initialises the virtual screen and starts mapping for that url and any persisted
 * monitor id. The mapping model's Completed event is turned into a ConfigurationResult and raised
 * as Done. After a successful mapping, statistics on display devices, screens and the tracked
 * screen are recorded before Done is raised. The Completed subscription is made in the constructor
 * and removed in Dispose, which also disposes and clears the mapping model; Close only closes the
 * mapping window.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.Contract;
using Tobii.Configuration.MonitorMapping;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using IEyeTrackingScreenProvider = Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider;
using Tobii.Tech.NETCommon.Mathematics;
using DisposableBase = Tobii.Configuration.Common.Utils.DisposableBase;

namespace Tobii.Configuration.ConfigurationFlows
{
    public class SetupDisplayFlow : DisposableBase, IConfigurationFlow
    {
        private readonly IVirtualScreen _virtualScreen;
        /// <summary>
        /// This field is not readonly because Dispose sets it to null; Close and Dispose both check
        /// for null before using it.
        /// </summary>
        private IMappingModel _mappingModel;
        private readonly IFlowConfigurationResolver _configurationResolver;

        private SetupDisplayFlowConfiguration _configuration;

        [NotNull]
        private readonly IStatisticsRecorder _statisticsRecorder;

        [NotNull]
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        public SetupDisplayFlow(IVirtualScreen virtualScreen, IMappingModel mappingModel, IFlowConfigurationResolver configurationResolver, IStatisticsRecorder statisticsRecorder, [NotNull] IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _virtualScreen = virtualScreen;
            _mappingModel = mappingModel;
            _configurationResolver = configurationResolver;
            _statisticsRecorder = statisticsRecorder;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            // The subscription is made at construction, so it lives as long as the flow and must
            // be removed in Dispose.
            _mappingModel.Completed += MonitorMappingModelOnDone;
        }

        public event EventHandler<ConfigurationResultEventArgs> Done;

        public FlowType Type => FlowType.SetupDisplay;

        public void Run(EyeTrackerUrl eyeTrackerUrl)
        {
            // The configuration is fetched on each Run, so the persisted monitor id reflects the
            // state at start.
            _configuration = _configurationResolver.GetDisplaySetupConfiguration();

            if (_configuration == null)
            {
                this.LogError("SetupDisplayFlow: Failed to start as no valid initial configuration could be accessed from Interaction Engine");
                HandleDone(ConfigurationResult.Error);
                return;
            }

            if (eyeTrackerUrl != null && _configuration.EyeTrackerUrl != eyeTrackerUrl)
            {
                this.LogError("SetupDisplayFlow: Eye tracker url does not match the tracker url argument");
                HandleDone(ConfigurationResult.Error);
                return;
            }

            // The configuration is not null at this point, so this catches a resolved
            // configuration with no url. That case throws instead of reporting Error, because
            // mapping cannot start without a url.
            if (_configuration?.EyeTrackerUrl == null)
            {
                throw new InvalidOperationException("Eye tracker url must be defined before starting setup display flow");
            }

            // The virtual screen is initialised before mapping starts. TrackedMonitorInstanceId
            // may be absent when none was persisted.
            _virtualScreen.Init();
            _mappingModel.StartMapping(_configuration.EyeTrackerUrl, _configuration.TrackedMonitorInstanceId);
        }

        /// <summary>
        /// Only the mapping window is closed; the Completed subscription and the model stay until
        /// Dispose.
        /// </summary>
        public void Close()
        {
            this.LogInfo("Close window for monitor mapping");
            _mappingModel?.Close();
        }

        /// <summary>
        /// The null check makes repeated Dispose calls return early after the first.
        /// </summary>
        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (_mappingModel == null)
            {
                return;
            }

            this.LogInfo("Disposing Mapping model");
            _mappingModel.Completed -= MonitorMappingModelOnDone;
            _mappingModel.Dispose();
            _mappingModel = null;
        }

        private void MonitorMappingModelOnDone(object sender, GenericEventArgs<MappingResult> genericEventArgs)
        {
            // Error and FatalError both become Error. Only Success records statistics, and these
            // run before Done is raised.
            switch (genericEventArgs.Argument)
            {
                case MappingResult.Aborted:
                    HandleDone(ConfigurationResult.Aborted);
                    break;

                case MappingResult.Error:
                    HandleDone(ConfigurationResult.Error);
                    break;

                case MappingResult.FatalError:
                    HandleDone(ConfigurationResult.Error);
                    break;

                case MappingResult.Success:
                    LogStatistics();
                    HandleDone(ConfigurationResult.Success);
                    break;

                default:
                    // A mapping result outside the known cases throws instead of completing the
                    // flow.
                    throw new ArgumentOutOfRangeException("Unsupported ConfigurationResult:  " + genericEventArgs.Argument);
            }
        }

        private void HandleDone(ConfigurationResult result)
        {
            this.LogInfo($"Completed setup display with result {result}");
            Done?.Invoke(this, new ConfigurationResultEventArgs(result));
        }

        private void LogStatistics()
        {
            LogDisplaySetup();

            // The screen list is read once and shared by both loggers, so both record the same
            // snapshot.
            var currentScreenSetup = _eyeTrackingScreenProvider.Current.Screens.ToList();
            LogScreenSetup(currentScreenSetup);
            LogTrackedScreen(currentScreenSetup);
        }

        private void LogDisplaySetup()
        {
            var currentDisplaySetup = _eyeTrackingScreenProvider.Current.DisplayDevices.ToList();
            foreach (var displayDevice in currentDisplaySetup)
            {
                // One record is written per display device. The last field is "WMI" or an empty
                // string, depending on brightness support.
                _statisticsRecorder.Record("settings.system.display.info",
                                           displayDevice.AdapterDeviceName,                         // "PhysicalDisplayDevice_0"
                                           displayDevice.DeviceInstanceId,                          // "ddd0\monitor1\4&27c29fbb&0&UID2621441"

                                           displayDevice.HardwareId,                                // "MON_GSM5ADF"
                                           displayDevice.IsRemovable ? "Removable" : "NonRemovable",

                                           displayDevice.NativeResolution.Width,                    // "1920"
                                           displayDevice.NativeResolution.Height,                   // "1080"

                                           displayDevice.SizeHint.Width,                            // "359"
                                           displayDevice.SizeHint.Height,                           // "201"

                                           displayDevice.SupportsWmiBrightness ? "WMI" : ""       // "Wmi" if display supports brightness control
                );
            }
        }

        /// <summary>
        /// One record is written per screen, using device bounds and primary and duplicated flags.
        /// </summary>
        private void LogScreenSetup(System.Collections.Generic.List<ScreenInformation> currentScreenSetup)
        {
            foreach (var screen in currentScreenSetup)
            {
                var screenBounds = screen.DeviceBounds;
                _statisticsRecorder.Record("settings.system.screen.info",
                                           screen.DeviceName,                                       // "1"

                                           screen.IsPrimaryScreen ? "Main" : "Secondary",           // "Secondary"

                                           screenBounds.X,                                          // "2560"
                                           screenBounds.Y,                                          // "0"
                                           screenBounds.Width,                                      // "1920"
                                           screenBounds.Height,                                     // "1080"

                                           screen.IsDuplicated ? "Duplicated" : "NotDuplicated");
            }
        }

        private void LogTrackedScreen(System.Collections.Generic.List<ScreenInformation> currentScreenSetup)
        {
            // The tracked screen is the one whose first display device's instance path equals the
            // mapping model's selected monitor id in upper case. The other side of the comparison
            // is not converted, so the match is case-sensitive against DeviceInstancePath.
            var trackedScreen =
                currentScreenSetup.FirstOrDefault(screenInformation => screenInformation.FirstDisplayDevice.DeviceInstancePath == _mappingModel.SelectedPhysicalMonitorInstanceId.ToUpper());

            Rectangle screenBounds = trackedScreen.DeviceBounds;
            // Physical width and height are recorded only when they were measured, not estimated.
            // In that case the record has nine values; otherwise it has seven.
            if (!trackedScreen.PhysicalDimensionsGuesstimated)
            {
                _statisticsRecorder.Record("settings.system.trackedscreen.info",
                                           trackedScreen.MonitorDpi.X,                             // "96"
                                           trackedScreen.MonitorDpi.Y,                             // "96"

                                           trackedScreen.DeviceName,                               // "2"
                                           screenBounds.X,                                         // "0"
                                           screenBounds.Y,                                         // "0"
                                           screenBounds.Width,                                     // "1920"
                                           screenBounds.Height,                                    // "1080"
                                           trackedScreen.PhysicalDimensions.Width,                 // "345"
                                           trackedScreen.PhysicalDimensions.Height                 // "194"
                );
            }
            else
            {
                _statisticsRecorder.Record("settings.system.trackedscreen.info",
                                           trackedScreen.MonitorDpi.X,                             // "96"
                                           trackedScreen.MonitorDpi.Y,                             // "96"

                                           trackedScreen.DeviceName,                               // "2"
                                           screenBounds.X,                                         // "0"
                                           screenBounds.Y,                                         // "0"
                                           screenBounds.Width,                                     // "1920"
                                           screenBounds.Height                                     // "1080"
                );
            }
        }
    }
}
