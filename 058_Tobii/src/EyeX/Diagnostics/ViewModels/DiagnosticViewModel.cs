/*
 * Drives the troubleshooter wizard by wiring the step view models together with commands. Each
 * choice deactivates the current step and activates the next, and every path ends in data
 * collection through one shared DiagnosticDataCollector. The class tracks server connection,
 * device status, tracker URL, generation and the enabled flag from observers, and each change
 * calls Refresh to update which actions the steps offer. Image capture is offered only while
 * PossibleToCollectImages holds, and captured images are added as an extra collector before the
 * package is built. Close detaches the observer handlers it owns and raises Done.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Tobii.EyeX.Common.Commands;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.WindowsRegistry;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.EyeX.Diagnostics.Logging;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.StreamEngine.Net;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    public class DiagnosticViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Raised by Close so that the owner can dismiss the troubleshooter.
        /// </summary>
        public event EventHandler Done;

        private readonly IContext _context;
        private EyeTrackingDeviceStatus _eyeTrackingDeviceStatus;

        private readonly DiagnosticDataCollector _dataCollector;
        private readonly IStatisticsRecorder _statisticRecorder;
        private readonly EngineStateObserver<string> _eyeTrackerUrlEngineStateObserver;
        private readonly EngineStateObserver<string> _eyeTrackingInfoGenerationObserver;
        private readonly EngineStateObserver<bool> _eyeTrackingEnabledStateObserver;
        private bool _serverConnected;
        private string _trackerGeneration;
        private EyeTrackerUrl _eyeTrackerUrl;
        private bool _eyeTrackingEnabled;

        public ProblemViewModel FirstScreenContext { get; set; }
        public ConfirmationViewModel ConfirmationContext { get; set; }
        public CannotGetTheTrackerUpAndRunningViewModel TrackerIssueContext { get; set; }
        public DataCollectionViewModel DataCollectionContext { get; set; }
        public AccuracyAndPrecisionViewModel AccuracyAndPrecisionContext { get; set; }
        public ProblemsDetectingEyesViewModel ProblemDetectionContext { get; set; }

        public DiagnosticViewModel(IContext context, EngineStateObserver<EyeTrackingDeviceStatus> deviceStatusStateObserver, IStatisticsRecorder statisticRecorder, FlowType configurationFlowType)
        {
            this.LogInfo("DiagnosticViewModel: Start diagnostic troubleshooter");
            _statisticRecorder = statisticRecorder;
            _context = context;
            // The handler is attached before the current state is read, so the field starts from
            // the present connection state and then follows every change.
            _context.ConnectionStateChanged += (sender, args) =>
            {
                _serverConnected = args.State == ConnectionState.Connected;
                Refresh();
            };
            _serverConnected = _context.ConnectionState == ConnectionState.Connected;

            // Invalid values are ignored, so the last valid status stays in force.
            deviceStatusStateObserver.Changed += (sender, value) =>
            {
                if (!value.IsValid)
                {
                    return;
                }
                _eyeTrackingDeviceStatus = value.Value;
                Refresh();
            };
            // The status stays NotAvailable until a valid status arrives, which keeps both
            // IsTracking and PossibleToCollectImages false.
            _eyeTrackingDeviceStatus = deviceStatusStateObserver.GetStateValueOrDefault(EyeTrackingDeviceStatus.NotAvailable);

            _eyeTrackerUrlEngineStateObserver = new EngineStateObserver<string>(_context, "eyeTracking.info.url");
            _eyeTrackerUrlEngineStateObserver.Changed += EyeTrackerUrlEngineStateObserverOnChanged;
            // If the EyeTrackerUrl constructor throws, the URL stays null, which disables image
            // capture.
            try
            {
                _eyeTrackerUrl = new EyeTrackerUrl(_eyeTrackerUrlEngineStateObserver.GetStateValueOrDefault(""));
            }
            catch
            {
                _eyeTrackerUrl = null;
            }

            _eyeTrackingInfoGenerationObserver = new EngineStateObserver<string>(_context, "eyeTracking.info.generation");
            _eyeTrackingInfoGenerationObserver.Changed += EyeTrackingInfoGenerationChanged;
            // The empty default fails the generation check in PossibleToCollectImages until a
            // generation is reported.
            _trackerGeneration = _eyeTrackingInfoGenerationObserver.GetStateValueOrDefault("");

            _eyeTrackingEnabledStateObserver = new EngineStateObserver<bool>(_context, "global.eyeTrackingEnabled");
            _eyeTrackingEnabledStateObserver.Changed += EyeTrackingEnabledStateObserverOnChanged;
            // Unlike the device status, eye tracking is assumed enabled when no state is known
            // yet.
            _eyeTrackingEnabled = _eyeTrackingEnabledStateObserver.GetStateValueOrDefault(true);

            var problemScreen = new ProblemViewModel();
            var accuracyAndPrecisionScreen = new AccuracyAndPrecisionViewModel();
            var confirmationScreen = new ConfirmationViewModel();
            var cannotGetTheTrackerUpAndRunningViewModel = new CannotGetTheTrackerUpAndRunningViewModel();
            var problemDetectingEyes = new ProblemsDetectingEyesViewModel();

            // The collector must exist before the data collection screen, which receives it. It is
            // also kept in a field so that TryCollectImages can add the image collector to the
            // same instance.
            _dataCollector = CreateDataCollector();
            var dataCollectionScreen = new DataCollectionViewModel(_dataCollector, _context, _statisticRecorder);

            // Navigation works only through the Active flags: each command hides its own step and
            // shows the next one.
            problemScreen.CannotGetTrackerUpAndRunningCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: CantGetTrackerUpAndRunning");
                problemScreen.Active = false;
                cannotGetTheTrackerUpAndRunningViewModel.Active = true;
            });
            problemScreen.DetectionProblemCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: DetectionProblem");
                problemScreen.Active = false;
                problemDetectingEyes.Active = true;
            });
            // This path collects data straight away, with no image capture step.
            problemScreen.CollectDataCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: CollectData");
                problemScreen.Active = false;
                dataCollectionScreen.Active = true;
                dataCollectionScreen.CollectData();
            });
            problemScreen.AccuracyAndPrecisionCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: AccuracyAndPrecision");
                problemScreen.Active = false;
                accuracyAndPrecisionScreen.Active = true;
            });
            // When images can be captured, the user is first sent to the confirmation step.
            // Otherwise collection starts immediately without images.
            accuracyAndPrecisionScreen.CollectDataCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: accuracyAndPrecisionScreen.CollectDataCommand");
                if (PossibleToCollectImages)
                {
                    accuracyAndPrecisionScreen.Active = false;
                    confirmationScreen.Active = true;
                }
                else
                {
                    accuracyAndPrecisionScreen.Active = false;
                    dataCollectionScreen.Active = true;
                    dataCollectionScreen.CollectData();
                }
            });
            // This step branches the same way as the accuracy step: the confirmation step when
            // images are possible, otherwise direct collection.
            problemDetectingEyes.CollectDataCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: problemDetectingEyes.CollectDataCommand");
                if (PossibleToCollectImages)
                {
                    problemDetectingEyes.Active = false;
                    confirmationScreen.Active = true;
                }
                else
                {
                    problemDetectingEyes.Active = false;
                    dataCollectionScreen.Active = true;
                    dataCollectionScreen.CollectData();
                }
            });
            cannotGetTheTrackerUpAndRunningViewModel.CollectDataCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: CantGetTrackerUpAndRunningCollectData");
                cannotGetTheTrackerUpAndRunningViewModel.Active = false;
                dataCollectionScreen.Active = true;
                dataCollectionScreen.CollectData();
            });
            // Accepting without images starts plain collection at once.
            confirmationScreen.AcceptCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: ConfirmationScreenAcceptWithoutImages");
                confirmationScreen.Active = false;
                dataCollectionScreen.Active = true;
                dataCollectionScreen.CollectData();
            });
            // Accepting with images goes through CollectDataWithImages, which shows the collection
            // step before the capture starts.
            confirmationScreen.AcceptWithImagesCommand = new DelegateCommand(() =>
            {
                this.LogInfo("DiagnosticViewModel: ConfirmationScreenAcceptWithImages");
                confirmationScreen.Active = false;
                CollectDataWithImages(dataCollectionScreen);
            });
            // A statistics event is recorded before the support link is opened.
            dataCollectionScreen.GoToSupportCommand = new DelegateCommand(() =>
            {
                _statisticRecorder.Record("troubleshooter.gotosupport");
                this.LogInfo("DiagnosticViewModel: DataCollectionGoToSupport");
                GoToSupport();
            });

            FirstScreenContext = problemScreen;
            AccuracyAndPrecisionContext = accuracyAndPrecisionScreen;
            ProblemDetectionContext = problemDetectingEyes;
            ConfirmationContext = confirmationScreen;
            DataCollectionContext = dataCollectionScreen;
            TrackerIssueContext = cannotGetTheTrackerUpAndRunningViewModel;

            // Troubleshoot starts at the problem selection step and TroubleshootLite goes straight
            // to collection. Any other flow type leaves every step inactive.
            switch (configurationFlowType)
            {
                case FlowType.Troubleshoot:
                    problemScreen.Active = true;
                    break;
                case FlowType.TroubleshootLite:
                    dataCollectionScreen.Active = true;
                    dataCollectionScreen.CollectData();
                    break;
            }

            // Init eyetracker factory so we can use wrappers for streamengine API
            EyeTrackerFactory.Init(null);
            // Refresh runs last because it reads the step contexts assigned above. Observer
            // callbacks that fire earlier find those contexts still null and skip them.
            Refresh();
        }

        /// <summary>
        /// An empty string or a URL the constructor rejects clears the URL. Image capture is then
        /// switched off at the following Refresh.
        /// </summary>
        private void EyeTrackerUrlEngineStateObserverOnChanged(object o, EngineStateValue<string> engineStateValue)
        {
            if (!engineStateValue.IsValid)
            {
                return;
            }
            try
            {
                this.LogInfo(string.Format("Eye tracker url changed to {0}", engineStateValue.Value));
                _eyeTrackerUrl = string.IsNullOrEmpty(engineStateValue.Value) ? null : new EyeTrackerUrl(engineStateValue.Value);
            }
            catch
            {
                _eyeTrackerUrl = null;
            }
            Refresh();
        }

        /// <summary>
        /// Invalid values are ignored and the previous flag is kept.
        /// </summary>
        private void EyeTrackingEnabledStateObserverOnChanged(object sender, EngineStateValue<bool> engineStateValue)
        {
            if (!engineStateValue.IsValid)
            {
                return;
            }
            this.LogInfo(string.Format("Eye tracking enabled changed to {0}", engineStateValue.Value));
            _eyeTrackingEnabled = engineStateValue.Value;
            Refresh();
        }

        /// <summary>
        /// Invalid values are ignored, and a valid value replaces the generation used by
        /// PossibleToCollectImages.
        /// </summary>
        private void EyeTrackingInfoGenerationChanged(object sender, EngineStateValue<string> e)
        {
            if (!e.IsValid)
            {
                return;
            }
            this.LogInfo(string.Format("Eye tracking generation changed to {0}", e.Value));
            _trackerGeneration = e.Value;
            Refresh();
        }

        /// <summary>
        /// Image capture needs a parsed URL, the generation "IS4" in any letter case, eye tracking
        /// enabled, and a status of Tracking, TrackingPaused or InvalidConfiguration. Unlike
        /// IsTracking, it does not check the server connection.
        /// </summary>
        private bool PossibleToCollectImages
        {
            get
            {
                return _eyeTrackerUrl != null &&
                       _trackerGeneration.ToUpper(CultureInfo.InvariantCulture) == "IS4" &&
                       _eyeTrackingEnabled &&
                       (_eyeTrackingDeviceStatus == EyeTrackingDeviceStatus.Tracking ||
                        _eyeTrackingDeviceStatus == EyeTrackingDeviceStatus.TrackingPaused ||
                        _eyeTrackingDeviceStatus == EyeTrackingDeviceStatus.InvalidConfiguration);
            }
        }

        /// <summary>
        /// The collection step is shown first, then capture is attempted. A false result means
        /// capture was not possible, so plain collection is started here. On success, the Done
        /// handler in TryCollectImages has already started collection, so it is not started a
        /// second time.
        /// </summary>
        private async void CollectDataWithImages(DataCollectionViewModel dataCollectionScreen)
        {
            dataCollectionScreen.Active = true;
            var imagesCollected = await TryCollectImages();
            if (!imagesCollected)
            {
                // DataCollectionContext holds the same instance that was passed in as the
                // parameter.
                DataCollectionContext.CollectData();
            }
        }

        /// <summary>
        /// The returned task completes with false at once when capture is not possible. Otherwise
        /// it completes with true only from the Done handler, so it stays pending until the image
        /// collector raises Done.
        /// </summary>
        private System.Threading.Tasks.Task<bool> TryCollectImages()
        {
            if (!PossibleToCollectImages)
            {
                this.LogInfo("Skip image collection as tracker is not in a state where images can be collected");
                return System.Threading.Tasks.Task.FromResult(false);
            }

            var _taskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
            var imageCollector = new ImageCollector();
            imageCollector.Done += (sender, outputPath) =>
            {
                this.LogInfo("DiagnosticViewModel: ImageCollectionCompleted");
                // An empty output path adds no image collector, but collection still runs
                // afterwards.
                if (!string.IsNullOrEmpty(outputPath))
                {
                    // Captured images end up in an EyeData category folder inside the package.
                    var imageCollectorDataCollector = new EyeTrackerImageDataCollector("EyeData", outputPath);
                    _dataCollector.AddCollector(imageCollectorDataCollector);
                }

                DataCollectionContext.CollectData();
                _taskCompletionSource.TrySetResult(true);
            };

            // Capture runs on a thread-pool task. That task's own result is not observed; the
            // returned task is completed by the Done handler instead.
            System.Threading.Tasks.Task.Run(()=>imageCollector.Collect(_eyeTrackerUrl));
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Each launch method logs, records a statistics event, and asks the context to open the
        /// matching configuration tool with no argument.
        /// </summary>
        public void LaunchTestEyeTracking()
        {
            this.LogInfo("DiagnosticViewModel: Launch Test Eye Tracking");
            _statisticRecorder.Record("troubleshooter.launch.testeyetracking");
            _context.LaunchConfigurationTool(ConfigurationTool.TestEyeTracking, null);
        }

        public void LaunchPositionGuide()
        {
            this.LogInfo("DiagnosticViewModel: Launch Position Guide");
            _statisticRecorder.Record("troubleshooter.launch.positionguide");
            _context.LaunchConfigurationTool(ConfigurationTool.EyePosition, null);
        }

        public void LaunchFaq()
        {
            this.LogInfo("DiagnosticViewModel: Launch FAQ");
            _statisticRecorder.Record("troubleshooter.gotofaq");
            var linkFormat = SupportLinkHelper.GetFaqLink();
            this.LogInfo(string.Format(CultureInfo.InvariantCulture, "DiagnosticViewModel: GeneratedFaqLink {0}", linkFormat));
            // Process.Start can return null when no new process is started, hence the
            // null-conditional Dispose.
            Process.Start(linkFormat)?.Dispose();
        }

        /// <summary>
        /// Lists the sources that every package gathers, with the package written to a folder on
        /// the desktop. Several entries share a category name such as Tobii, Tobii Interaction or
        /// Wmi, so their files merge into one folder. The DateTime arguments are computed here, so
        /// they are fixed when the view model is built rather than when a package is created.
        /// </summary>
        private DiagnosticDataCollector CreateDataCollector()
        {
            var tetServerAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TetServer");
            var tetServerLiteAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TetServer/lite");
            var tobiiCommonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tobii");
            var tobiiLocalAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Tobii");
            var tobiiInteractionAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Tobii/Tobii Interaction");
            var tobiigameHubAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Tobii/Tobii GameHub");
            var squirrelFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SquirrelTemp");
            var tobiiInstallLogs = Path.Combine(Path.GetTempPath());
            var helloDmftLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tobii/HelloDMFT");
            var driverLogs = Path.Combine(Environment.ExpandEnvironmentVariables("%systemroot%"), "INF");

            var outputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "TobiiDiagnosticFolder");

            var dataCollectors = new System.Collections.Generic.List<IDataCollector>
            {
                new FolderCollector("Tobii", tobiiCommonAppData, false, new[] {"Tobii.EyeX.Settings.log"}),
                new FolderCollector("Tobii Interaction", tobiiCommonAppData, true, new[] {"*.txt"}, DateTime.Now.AddHours(-48)),
                new WmiVendorInfo("Wmi"),
                new WmiDesktopMonitors("Wmi"),
                new WmiOperatingSystem("Wmi"),
                new WmiPNPDevices("Wmi"),
                new WmiUsbControllers("Wmi"),
                new WmiUsbHubs("Wmi"),
                new WindowsEventLogCollector("EventLog"),
                new FolderCollector("Tetserver", tetServerAppData, false),
                new FolderCollector("Tetserver lite", tetServerLiteAppData, false),

                new FolderCollector("Tobii", tobiiLocalAppData, false, new[] {"*.txt"},DateTime.Now.AddHours(-48)),
                new FolderCollector("Tobii Interaction", tobiiInteractionAppData, true, new[] {"*.txt"},DateTime.Now.AddHours(-48)),
                new FolderCollector("Tobii GameHub", tobiigameHubAppData, true, new[] {"*.*"},100),
                new FolderCollector("Tobii Installer", tobiiInstallLogs, false,new[]{"Tobii_Eye_Tracking_20*.log"},40),
                new FolderCollector(@"Tobii GameHub\Installer", tobiiInstallLogs, false,new[]{"Tobii_Game_Hub_20*.log"},6),
                new FolderCollector(@"Tobii GameHub\Squirrel Installer", squirrelFolder, false,new[]{"*.*"},15),
                new FolderCollector(@"Hello DMFT", helloDmftLog, false,new[]{"Log*.txt"}),
                new FolderCollector(@"Driver", driverLogs, false,new[]{"setupapi.*"})
            };

            return new DiagnosticDataCollector(outputPath, dataCollectors);
        }

        /// <summary>
        /// Detaches the handlers from the three observers this class created, then raises Done for
        /// the owner.
        /// </summary>
        public void Close()
        {
            this.LogInfo("DiagnosticViewModel: Close");
            _eyeTrackingInfoGenerationObserver.Changed -= EyeTrackingInfoGenerationChanged;
            _eyeTrackingEnabledStateObserver.Changed -= EyeTrackingEnabledStateObserverOnChanged;
            _eyeTrackerUrlEngineStateObserver.Changed -= EyeTrackerUrlEngineStateObserverOnChanged;
            Done?.Invoke(this, EventArgs.Empty);
        }

        private void GoToSupport()
        {
            // Unlike LaunchFaq, this records no statistics event itself; the support command
            // records one before calling it.
            var linkFormat = SupportLinkHelper.GetSupportLink();
            this.LogInfo(string.Format(CultureInfo.InvariantCulture, "DiagnosticViewModel: GeneratedSupportLink {0}", linkFormat));
            Process.Start(linkFormat)?.Dispose();
        }

        /// <summary>
        /// IsTracking requires a connected server, a status of Tracking or TrackingPaused, and eye
        /// tracking enabled. It decides whether the test and positioning tools are offered.
        /// </summary>
        private bool IsTracking
        {
            get
            {
                return (_eyeTrackingDeviceStatus == EyeTrackingDeviceStatus.Tracking ||
                        _eyeTrackingDeviceStatus == EyeTrackingDeviceStatus.TrackingPaused) && _serverConnected && _eyeTrackingEnabled;
            }
        }

        /// <summary>
        /// Refresh is called from every state handler, possibly before the step contexts have been
        /// assigned, hence the null checks.
        /// </summary>
        private void Refresh()
        {
            if (AccuracyAndPrecisionContext != null)
            {
                AccuracyAndPrecisionContext.CanTestEyeTracking = IsTracking;
                AccuracyAndPrecisionContext.CanShowEyePositioning = IsTracking;
            }

            if (ConfirmationContext != null)
            {
                ConfirmationContext.CanCollectImageData = PossibleToCollectImages;
            }
        }
    }
}
