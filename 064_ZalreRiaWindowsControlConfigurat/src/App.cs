/*
 * Runs a single-instance WPF setup guide. On startup it starts and connects to a server process,
 * builds an EyeX host with its state observers, loads translations, sets up licensing, and fills a
 * menu of setup and tutorial pages linked by named transitions. Notifications are muted while the
 * guide runs. When it closes they are unmuted again, and any types the user had already muted stay
 * muted. Command-line arguments, given at startup or forwarded from a later launch, choose the
 * page to open and the display language. Closing the menu decides whether to relaunch the
 * _windowsControl application, records that the guide has run and ends the process; Dispose then
 * releases the components it built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CommandLine;
using Tobii.EyeX.Common;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Licensing;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Applet;
using ZalreRia.EyeAssist.Client.Calibration;
using ZalreRia.EyeAssist.Client.Contracts;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Common;
using ZalreRia.EyeAssist.Common.EyeTracker;
using ZalreRia.EyeAssist.Common.Extensions;
using ZalreRia.EyeAssist.Common.Licensing;
using ZalreRia.EyeAssist.Common.View;
using ZalreRia.EyeAssist.ConfigurationGuide.Controls;
using ZalreRia.EyeAssist.ConfigurationGuide.Models;
using ZalreRia.EyeAssist.ConfigurationGuide.ViewModels;
using ZalreRia.EyeAssist.ConfigurationGuide.Views;
using ZalreRia.EyeAssist.Foundation;
using ZalreRia.EyeAssist.Foundation.Configuration;
using ZalreRia.EyeAssist.Foundation.EyeTracker;
using Tobii.GazeSelection.FrameworkAbstraction;
using Tobii.GazeSelection.FrameworkAbstraction.EyeX;
using ZalreRia.EyeAssist.Foundation.Screen;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.Extensions;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.EyeAssist.Menus.Transitions;
using ZalreRia.EyeAssist.Tutorial.Models.WindowsControl;
using ZalreRia.EyeAssist.Tutorial.ViewModels;
using ZalreRia.EyeAssist.Tutorial.ViewModels.WindowsControl;
using ZalreRia.EyeAssist.Tutorial.Views.WindowsControl;
using ZalreRia.SharedComponents;
using ZalreRia.SharedComponents.Application;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.FontSize;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Resolution;
using ZalreRia.SharedComponents.Utilities;
using Logger = ZalreRia.EyeAssist.Common.ClientLog;
using NotificationType = ZalreRia.EyeAssist.Client.Settings.NotificationType;
using FirmwareUpdateContract = Tobii.EyeX.Common.FirmwareUpdateContract;

namespace ZalreRia.WindowsControl.ConfigurationGuide
{
    /// <summary>
    /// Keeps a reference to each EyeX observer and service it creates, so they can be handed to the
    /// page view models and released on exit. Most fields stay null until Initialize runs, which is
    /// why Dispose checks each one for null.
    /// </summary>
    public class App : ApplicationBase, ISingleInstanceApplication
    {
        /// <summary>
        /// Used as the client name given to ServerManager, as the name for the EyeX WPF properties
        /// controller, and in log messages.
        /// </summary>
        private const string ApplicationName = "WindowsControlConfigurationGuide";
        /// <summary>
        /// Product name handed to the licensing strategy, together with the icon URI built in the
        /// constructor.
        /// </summary>
        private const string WindowsControlProductName = "Windows Control";

        /// <summary>
        /// Milliseconds Initialize waits before checking the server connection a second time; if it
        /// is still down, the guide shows a notification and exits.
        /// </summary>
        private const int ConnectionCheckWaitDuration = 3000;
        private readonly WindowsControlApplication _windowsControl = new WindowsControlApplication();
        private readonly WindowsControlSettingsApplication _windowsControlSettingsApplication = new WindowsControlSettingsApplication();
        private readonly SmorgasbordApplication _smorgasbordApplication = new SmorgasbordApplication();
        private readonly Uri _productIcon;
        private EngineStateObserver<EyeTrackingConfigurationStatus> _configurationStatusObserver;
        /// <summary>
        /// Notification types that were already muted before the guide muted everything. It starts
        /// empty, so unmuting before any muting would unmute every type.
        /// </summary>
        private IEnumerable<NotificationType> _alreadySuppressedNotificationTypes = new List<NotificationType>();
        private EngineStateObserver<bool> _profileNameViewStateObserver;
        private EngineStateObserver<string> _firmwareVersionObserver;
        private EngineStateObserver<string> _platformTypeObserver;
        private EngineStateObserver<string> _modelObserver;
        private EngineStateObserver<string> _serialNumberObserver;
        private EngineStateObserver<FirmwareUpdateContract.FirmwareUpdateInformation> _updateFirmwareStateObserver;
        private IEyeTracker _eyeTracker;
        private EngineStateObserver<GazeTracking> _gazeTrackingObserver;
        private EngineStateObserver<EyeTrackingDeviceStatus> _eyeTrackerStatusObserver;
        private ActiveConfigurationToolsStateObserver _activeConfigurationToolsStateObserver;
        private EngineStateObserver<Tobii.Tech.NETCommon.Mathematics.Rectangle> _screenBoundsObserver;
        private EngineStateObserver<Tobii.Tech.NETCommon.Mathematics.Size> _displaySizeObserver;
        private IFundedDeviceHelper _fundedDeviceHelper;
        private ILicensingManager _licensingManager;
        private ConfirmCloseWindow _confirmCloseWindow;
        private LicensingStrategy _licensingStrategy;
        private ILicensingInformationProvider _licensingInformationProvider;
        private ILicenseValidator _licensingValidator;
        private EyeXConfigurationState _configurationState;
        private MainWindow _mainWindow;
        private ViewModels.MainWindowViewModel _mainWindowViewModel;
        private ArgumentInputDispatcher _argumentInputDispatcher;
        private Host _host;
        private LocalizedResourceManager _resourceManager;
        private ServerManager _serverManager;
        private IEyeAssistServiceCallback _serviceCallback;
        private SettingsProvider _settingsProvider;
        private EyeTrackedScreenProvider _eyeTrackedScreenProvider;
        private ViewModels.FinishViewModel _finishViewModel;
        private IGazeTrackingStateProvider _gazeTrackingStateProvider;
        /// <summary>
        /// Set once in InitializeMenu from _windowsControl.IsRunning. It decides whether
        /// OnMenuShown stops that application and whether OnMenuClosed restarts it when the user
        /// gave no answer, and it is passed on to the settings launch.
        /// </summary>
        private bool _windowsControlWasShownAtStartup;

        private IWpfPropertiesController _wpfPropertiesController;

        public App()
        {
            // Closing the main window does not end the process; only the explicit Shutdown calls
            // do, after PrepareForShutdown or a failed connection check.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Pack URI to an icon resource in the common assembly; it is used only by
            // InitializeLicensing.
            _productIcon = new Uri("pack://application:,,,/ZalreRia.EyeAssist.Common;component/Presentation/ApplicationIcons/WindowsControl.ico", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Returns "Welcome" while settings are not yet available (a null provider) or while the
        /// guide has never been completed, and "WelcomeBack" otherwise. It is used both for the
        /// first page and when a later launch passes no page.
        /// </summary>
        private string FirstPage
        {
            get
            {
                if (_settingsProvider == null || !_settingsProvider.ConfigGuideHasBeenCompleted)
                {
                    return "Welcome";
                }

                return "WelcomeBack";
            }
        }

        /// <summary>
        /// Arguments from later launches of the executable arrive through this dispatcher and go
        /// through ProcessArguments with isForwarding true; the handler is attached before Open so
        /// it is in place once listening starts.
        /// </summary>
        public void InitializeArgumentInputDispatching(ArgumentInputDispatcher dispatcher)
        {
            _argumentInputDispatcher = dispatcher;
            _argumentInputDispatcher.ArgumentInputReceived += ArgumentInputDispatcherArgumentInputReceivedHandler;
            _argumentInputDispatcher.Open();
        }

        /// <summary>
        /// Passes false so PrepareForShutdown does not relaunch the _windowsControl application.
        /// The settings application is instead told whether that application was running at
        /// startup, and then the guide shuts down.
        /// </summary>
        internal void LaunchWindowsControlSettingsAndShutdown(string page)
        {
            PrepareForShutdown(false);
            _windowsControlSettingsApplication.LaunchPage(page, _windowsControlWasShownAtStartup);
            Shutdown();
        }

        /// <summary>
        /// The base class is disposed first, then each component that was created. The host is
        /// disabled and disposed only after the observers and wrappers listed before it, as the
        /// warning below requires; the server manager, resource manager and finish view model
        /// follow the host.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            if (disposeManaged)
            {
                if (_argumentInputDispatcher != null)
                {
                    _argumentInputDispatcher.Close();
                    _argumentInputDispatcher.Dispose();
                }

                if (_fundedDeviceHelper != null)
                {
                    _fundedDeviceHelper.Dispose();
                }

                if (_mainWindowViewModel != null)
                {
                    _mainWindowViewModel.Dispose();
                }

                if (_licensingStrategy != null)
                {
                    _licensingStrategy.Dispose();
                }

                if (_licensingValidator != null)
                {
                    _licensingValidator.Dispose();
                }

                if (_licensingManager != null)
                {
                    _licensingManager.Dispose();
                }

                if (_eyeTrackedScreenProvider != null)
                {
                    _eyeTrackedScreenProvider.Dispose();
                }

                if (_eyeTracker != null)
                {
                    _eyeTracker.Dispose();
                }

                if (_eyeTrackerStatusObserver != null)
                {
                    _eyeTrackerStatusObserver.Dispose();
                }

                if (_gazeTrackingStateProvider != null)
                {
                    _gazeTrackingStateProvider.Dispose();
                }

                if (_gazeTrackingObserver != null)
                {
                    _gazeTrackingObserver.Dispose();
                }

                if (_configurationState != null)
                {
                    _configurationState.Dispose();
                }

                if (_activeConfigurationToolsStateObserver != null)
                {
                    _activeConfigurationToolsStateObserver.Dispose();
                }

                if (_configurationStatusObserver != null)
                {
                    _configurationStatusObserver.Dispose();
                }

                if (_serialNumberObserver != null)
                {
                    _serialNumberObserver.Dispose();
                }

                if (_modelObserver != null)
                {
                    _modelObserver.Dispose();
                }

                if (_platformTypeObserver != null)
                {
                    _platformTypeObserver.Dispose();
                }

                if (_firmwareVersionObserver != null)
                {
                    _firmwareVersionObserver.Dispose();
                }

                if (_wpfPropertiesController != null)
                {
                    _wpfPropertiesController.Dispose();
                }

                if (_host != null)
                {
                    // The connection is disabled before disposal so the host stops talking to the
                    // engine while its context is being torn down.
                    _host.DisableConnection();

                    // A failure from the host is logged as a warning rather than rethrown, so the
                    // server manager, resources and finish view model below are still disposed.
                    try
                    {
                        _host.Dispose();
                    }
                    catch (Tobii.Interaction.Client.InteractionApiException exception)
                    {
                        Log.Warn("If EyeX fails to shutdown the context then it means that some objects within are still alive and EyeX will tell you that with an ObjectLeakage message. " +
                            "Make sure you unhook and dispose all observers for EyeX (streams, paths etc) and dispose EyeX last.", exception);
                    }
                }

                if (_serverManager != null)
                {
                    _serverManager.Dispose();
                }

                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }

                if (_finishViewModel != null)
                {
                    _finishViewModel.Dispose();
                }
            }
        }

        /// <summary>
        /// The order matters. The server comes first because SettingsProvider reads through the
        /// ServerManager. The EyeX setup must precede the screen provider and EyeTrackerDevice,
        /// which take its observers. Resources and licensing must exist before InitializeMenu,
        /// because the page view models take the translations, the validator, the funded device
        /// helper and the strategy.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            var logger = new Logger();
            var serverStartup = new ServerStartup(logger);
            // Starts the server process with a fixed flag before the ServerManager is created, so
            // the manager can connect to it.
            serverStartup.StartServerProcess("--nowindowscontrol");
            _serviceCallback = new EyeAssistSettingsCallback();
            _serverManager = new ServerManager(logger, ApplicationName, serverStartup, _serviceCallback, true);
            _settingsProvider = new SettingsProvider(_serverManager);

            // Console logging follows the console process id reported through the settings and
            // switches to the new id whenever the server reports a change.
            Log.LogToConsole("Configuration Guide", _settingsProvider.ConsoleProcessId, LogLevel.Debug);
            _settingsProvider.ConsoleProcessIdChanged += (sender, args) => Log.LogToConsole("Configuration Guide", args.NewValue, LogLevel.Debug);

            InitializeEyeX();

            InitializeResources();

            // The gaze tracking observer is created here, after InitializeEyeX has built _host,
            // and feeds both the gaze state provider and the eye tracker device.
            _gazeTrackingObserver = _host.States.CreateGazeTrackingObserver();
            _gazeTrackingStateProvider = new GazeTrackingStateProvider(_gazeTrackingObserver);
            _eyeTrackedScreenProvider = new EyeTrackedScreenProvider(_host, _screenBoundsObserver, _displaySizeObserver);
            _eyeTracker = new EyeTrackerDevice(_host, _eyeTrackerStatusObserver, _gazeTrackingStateProvider, _serialNumberObserver, _modelObserver, _platformTypeObserver, _firmwareVersionObserver);
            // The font size and margin providers are keyed by the eye-tracked screen's device
            // name, and the handlers below keep them in step when the tracked screen changes.
            ResolutionBasedFontSizeProvider.Instance.ScreenName = _eyeTrackedScreenProvider.EyeTrackedScreen.DeviceName;
            _eyeTrackedScreenProvider.EyeTrackedScreenChanged += (sender, args) => ResolutionBasedFontSizeProvider.Instance.ScreenName = args.Screen.DeviceName;
            ResolutionBasedMarginProvider.Instance.ScreenName = _eyeTrackedScreenProvider.EyeTrackedScreen.DeviceName;
            ResolutionBasedMarginProvider.Instance.HorizontalBase = 6;
            _eyeTrackedScreenProvider.EyeTrackedScreenChanged += (sender, args) => ResolutionBasedMarginProvider.Instance.ScreenName = args.Screen.DeviceName;

            InitializeLicensing();
            InitializeMenu();
            // Notifications are muted from here until PrepareForShutdown, or the failed connection
            // check below, unmutes them. Any other exit path leaves notifications muted.
            SuppressAllNotifications(true);

            // The first page is shown while the view model is still disabled (IsEnabled was set to
            // false in InitializeMenu); it is enabled only once a server connection is confirmed.
            _mainWindowViewModel.ShowMenu(FirstPage);

            if (_serverManager.IsConnected)
            {
                _mainWindowViewModel.IsEnabled = true;
            }
            else
            {
                Log.WarnFormat("Detected that the EyeAssist server is not running. Attempting to start it and will wait {0}ms before giving up...", ConnectionCheckWaitDuration);
                // The delay continuation runs on a thread-pool thread, so Dispatcher.Invoke moves
                // the check back to the UI thread before it touches the view model or calls
                // Shutdown.
                Task.Delay(ConnectionCheckWaitDuration).ContinueWith(task =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (!_serverManager.IsConnected)
                        {
                            Log.Error("Failed to start the EyeAssist server! Cannot run the Configuration Guide without it. Shutting down...");
                            _smorgasbordApplication.ShowCouldNotConnectToEngineNotification();
                            // This exit skips PrepareForShutdown, so notifications are unmuted
                            // here, just before shutting down.
                            SuppressAllNotifications(false);
                            Shutdown();
                        }
                        else
                        {
                            Log.Info("Succeeded in starting the EyeAssist server!");
                            _mainWindowViewModel.IsEnabled = true;
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Nothing happens if parsing fails or if InitializeMenu has not yet created the view
        /// model. A non-empty Launch value opens that page; otherwise the menu goes back to
        /// FirstPage. Page changes are queued on the UI thread with BeginInvoke, but a language is
        /// applied at once. An unrecognised culture name makes the CultureInfo constructor throw.
        /// </summary>
        protected override void ParseArguments(bool isForwarding, string[] args)
        {
            var options = new CommandLineOptions();

            // parse the arguments into the options
            if (!CommandLine.Parser.Default.ParseArguments(args, options) || _mainWindowViewModel == null)
            {
                return;
            }

            if (options.Launch.Length > 0)
            {
                Log.InfoFormat("Launch: {0}'s {1} Page", ApplicationName, options.Launch);
                Application.Current.Dispatcher.BeginInvoke(new Action(() => LaunchPage(options.Launch)));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => _mainWindowViewModel.ShowMenu(FirstPage)));
            }

            if (!string.IsNullOrWhiteSpace(options.Language))
            {
                _resourceManager.ApplyResources(new CultureInfo(options.Language), Resources);
            }
        }

        /// <summary>
        /// Runs when another launch forwards its arguments; they are copied to an array and treated
        /// as forwarded input.
        /// </summary>
        private void ArgumentInputDispatcherArgumentInputReceivedHandler(object sender, ArgumentInputReceivedEventArgs e)
        {
            ProcessArguments(true, e.Arguments.ToArray());
        }

        /// <summary>
        /// Builds the single Host and the state observers created from it, each read from a named
        /// engine state path. These observers are passed on to the configuration state, the screen
        /// provider, the device wrapper and the page view models, so this must run before any of
        /// them is built.
        /// </summary>
        private void InitializeEyeX()
        {
            Log.Info("Initializing EyeX...");

            _host = new Host();
            _eyeTrackerStatusObserver = _host.States.CreateEyeTrackingDeviceStatusObserver();
            _configurationStatusObserver = _host.States.CreateStateObserver<EyeTrackingConfigurationStatus>("eyeTracking.configurationStatus");
            _profileNameViewStateObserver = _host.States.CreateStateObserver<bool>("signal.configflow.newprofileviewactive");
            _updateFirmwareStateObserver = _host.States.CreateStateObserver<FirmwareUpdateContract.FirmwareUpdateInformation>("signal.firmwareUpdate.firmwareUpdate");
            _activeConfigurationToolsStateObserver = new ActiveConfigurationToolsStateObserver(_host.Context);
            _configurationState = new EyeXConfigurationState(_host, _configurationStatusObserver, _updateFirmwareStateObserver, _profileNameViewStateObserver, _activeConfigurationToolsStateObserver);
            _screenBoundsObserver = _host.States.CreateScreenBoundsObserver();
            _displaySizeObserver = _host.States.CreateDisplaySizeObserver();
            _serialNumberObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.serialnumber");
            _modelObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.modelname");
            _platformTypeObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.platformType");
            _firmwareVersionObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.firmwareversion");

            // The controller is assigned to a static property, so every WPF region in the process
            // uses this host-backed controller under the application name.
            WpfRegionProperties.WpfPropertiesController = _wpfPropertiesController = new EyeXWpfPropertiesController(_host, ApplicationName);

            Log.Info("EyeX initialized.");
        }

        /// <summary>
        /// Loads the translation assembly by full name, using this executable's version.
        /// Assembly.Load throws if no assembly with that exact name and version can be found, and
        /// the guide cannot start without it. The loaded resources are then merged into the
        /// application's Resources dictionary.
        /// </summary>
        private void InitializeResources()
        {
            var coreAssembly = Assembly.GetExecutingAssembly();
            // Translations are loaded from the common assembly, pinned to this executable's own
            // version.
            var fullAssemblyName = string.Format(CultureInfo.InvariantCulture, "ZalreRia.EyeAssist.Common, Version={0}, Culture=neutral, PublicKeyToken=null", coreAssembly.GetName().Version);
            var translationAssembly = Assembly.Load(fullAssemblyName);

            _resourceManager = new LocalizedResourceManager();
            _resourceManager.SetSourceAssembly(translationAssembly);
            _resourceManager.InitializeResources(Resources);
        }

        private void InitializeMenu()
        {
            // Make sure we are on the thread were owning the Dispatcher
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(InitializeMenu);
                return;
            }

            // The window title is taken from the translations, which is why InitializeResources
            // must run first.
            var title = _resourceManager.GetTranslation("Application.WindowsControl.ConfigurationGuide.Name");

            // The view model starts disabled so that no page can be used until Initialize confirms
            // the server connection.
            _mainWindowViewModel = new ViewModels.MainWindowViewModel(_resourceManager, _eyeTracker)
            {
                IsEnabled = false,
                CloseCommand = new Command(OnCloseCommandExecute, o => true),
            };
            _mainWindow = new MainWindow(_eyeTrackedScreenProvider)
            {
                DataContext = _mainWindowViewModel,
                Title = title
            };

            var windowsControlIntroductionViewModel = new WindowsControlIntroductionStepViewModel("WindowsControl.Tutorial.Introduction", _mainWindowViewModel, _settingsProvider, _resourceManager)
            {
                IsGazeEnabled = false
            };
            // Skipping the tutorial jumps straight to the "Finish" page, bypassing every tutorial
            // step.
            windowsControlIntroductionViewModel.IsSkipEnabled = true;
            windowsControlIntroductionViewModel.SkipTutorialCommand = new Command(
                _ => _mainWindowViewModel.Transition("Finish"), 
                _ => true);

            // Captured before any page is shown, so that OnMenuShown and OnMenuClosed both act on
            // the state the application was in before the guide touched it.
            _windowsControlWasShownAtStartup = _windowsControl.IsRunning;
            Log.InfoFormat("Initializing the menu. Windows Control detected as {0}.", _windowsControlWasShownAtStartup ? "visible" : "not visible");

            _finishViewModel = new ViewModels.FinishViewModel("Finish", _mainWindowViewModel, _settingsProvider, _resourceManager);

            var calibrationViewModel = new CalibrationViewModel("Calibration", _mainWindowViewModel, _settingsProvider, _serverManager, _resourceManager, _smorgasbordApplication)
            {
                CalibrationType = CalibrationType.Fast
            };

            // The generic tutorial steps exclude the introduction and finish entries. The
            // introduction is registered below with its own view model, and the guide ends on its
            // own "Finish" page instead.
            var configuration = new WindowsControlTutorialStepsProvider(_resourceManager).TutorialSteps;

            configuration.Remove("WindowsControl.Tutorial.Introduction");
            configuration.Remove("WindowsControl.Tutorial.Finish");

            // Each page is registered by a name string, which must match the names used in the
            // transitions and in ShowMenu calls. Each view is wrapped in Lazy, so it is only built
            // the first time its page is needed.
            _mainWindowViewModel.AddMenuItem(new PageNotFoundViewModel("None", _mainWindowViewModel, _settingsProvider, _resourceManager), new Lazy<FrameworkElement>(() => new PageNotFoundView()));
            _mainWindowViewModel.AddMenuItem(new ViewModels.WelcomeViewModel("Welcome", _mainWindowViewModel, _settingsProvider, _resourceManager, _licensingValidator, _fundedDeviceHelper), new Lazy<FrameworkElement>(() => new Views.WelcomeView()));
            _mainWindowViewModel.AddMenuItem(new ViewModels.WelcomeBackViewModel("WelcomeBack", _mainWindowViewModel, _settingsProvider, _resourceManager), new Lazy<FrameworkElement>(() => new Views.WelcomeBackView()));
            _mainWindowViewModel.AddMenuItem(new ViewModels.LicensingViewModel("Licensing", _mainWindowViewModel, _settingsProvider, _resourceManager, _licensingValidator, _fundedDeviceHelper, _licensingStrategy), new Lazy<FrameworkElement>(() => new Views.LicensingView()));
            _mainWindowViewModel.AddMenuItem(new EyeTrackerViewModel("EyeTracker", _mainWindowViewModel, _settingsProvider, _resourceManager, _eyeTrackerStatusObserver, _configurationState), new Lazy<FrameworkElement>(() => new EyeTrackerView()));
            _mainWindowViewModel.AddMenuItem(new DisplaySetupViewModel("DisplaySetup", _mainWindowViewModel, _serverManager, _settingsProvider, _resourceManager, _host, _eyeTrackerStatusObserver, _configurationStatusObserver), new Lazy<FrameworkElement>(() => new DisplaySetupView()));
            _mainWindowViewModel.AddMenuItem(new CalibrationDoneViewModel("CalibrationDone", _mainWindowViewModel, _settingsProvider, _resourceManager), new Lazy<FrameworkElement>(() => new CalibrationDoneView()));
            _mainWindowViewModel.AddMenuItem(new ActivationMethodViewModel("ActivationMethod", _mainWindowViewModel, _settingsProvider, _resourceManager), new Lazy<FrameworkElement>(() => new Views.ActivationMethodView()));
            _mainWindowViewModel.AddMenuItem(windowsControlIntroductionViewModel, new Lazy<FrameworkElement>(() => new WindowsControlIntroductionStepView()));
            _mainWindowViewModel.AddGenericMenuItems(configuration, _mainWindowViewModel, _resourceManager, _settingsProvider);
            _mainWindowViewModel.AddMenuItem(_finishViewModel, new Lazy<FrameworkElement>(() => new Views.FinishView()));
            _mainWindowViewModel.AddMenuItem(calibrationViewModel, new Lazy<FrameworkElement>(() => new Views.CalibrationView()));

            // Forward path through setup: Welcome and Licensing go both ways, then Licensing,
            // EyeTracker, DisplaySetup, Calibration, CalibrationDone and ActivationMethod lead one
            // way each. ActivationMethod and the tutorial introduction go both ways.
            _mainWindowViewModel.AddBidirectionalTransition("Welcome", "Licensing");
            _mainWindowViewModel.AddTransition("Licensing", "EyeTracker");
            _mainWindowViewModel.AddTransition("EyeTracker", "DisplaySetup");
            _mainWindowViewModel.AddTransition("DisplaySetup", "Calibration");
            _mainWindowViewModel.AddTransition("Calibration", "CalibrationDone");
            _mainWindowViewModel.AddTransition("CalibrationDone", "ActivationMethod");
            _mainWindowViewModel.AddBidirectionalTransition("ActivationMethod", "WindowsControl.Tutorial.Introduction");

            // WelcomeBack leads only forward to Welcome, so a returning user rejoins the same
            // setup chain.
            _mainWindowViewModel.AddTransition("WelcomeBack", "Welcome");

            // Set up bidirectional transition between all tutorial steps except the base and finish step
            _mainWindowViewModel.AddBidirectionalTransitions(typeof(WindowsControlTutorialStepName).GetConstFieldValues<string>(
                false,
                new[]
                {
                    "WindowsControl.Tutorial",
                    "WindowsControl.Tutorial.Finish"
                }));

            // The sticky steps branch from StickyLeftClick to three neighbours. StickyMoveCursor
            // is the step that links to and from Finish.
            _mainWindowViewModel.AddBidirectionalTransition("WindowsControl.Tutorial.StickyTasks", "WindowsControl.Tutorial.StickyLeftClick");
            _mainWindowViewModel.AddBidirectionalTransition("WindowsControl.Tutorial.StickyLeftClick", "WindowsControl.Tutorial.StickyTasksSelection");
            _mainWindowViewModel.AddBidirectionalTransition("WindowsControl.Tutorial.StickyLeftClick", "WindowsControl.Tutorial.StickyMoveCursor");
            _mainWindowViewModel.AddBidirectionalTransition("WindowsControl.Tutorial.StickyMoveCursor", "Finish");

            // These handlers stop the _windowsControl application when the menu appears and decide
            // on relaunch and shutdown when it closes.
            _mainWindowViewModel.MenuShown += OnMenuShown;
            _mainWindowViewModel.MenuClosed += OnMenuClosed;
        }

        /// <summary>
        /// Stops the _windowsControl application only if it was running when the menu was built, so
        /// the two do not run side by side during setup.
        /// </summary>
        private void OnMenuShown(object sender, MenuVisibilityEventArgs e)
        {
            Log.InfoFormat("Menu shown. Should shutdown Windows Control = {0}", _windowsControlWasShownAtStartup);

            if (_windowsControlWasShownAtStartup)
            {
                _windowsControl.Shutdown();
            }
        }

        /// <summary>
        /// Unmutes notifications, optionally starts the _windowsControl application, and closes the
        /// main window. Because ShutdownMode is explicit, the process keeps running until the
        /// caller invokes Shutdown. ConfigGuideHasRun is then stored through the settings provider.
        /// </summary>
        private void PrepareForShutdown(bool startWindowsControl)
        {
            Log.InfoFormat("Shutting down. Should show Windows Control = {0}", startWindowsControl);
            SuppressAllNotifications(false);

            if (startWindowsControl)
            {
                _windowsControl.Launch();
            }

            _mainWindow.Close();

            _settingsProvider.ConfigGuideHasRun = true;
        }

        /// <summary>
        /// LaunchWindowsControlOnExit is a nullable choice. True relaunches, false does not, and
        /// null (no answer, for example when closing before Finish) relaunches only if the
        /// application was running at startup. Example: running at startup and closed early gives
        /// null, so hasUnanswered is true and the application is restarted.
        /// </summary>
        private void OnMenuClosed(object sender, MenuVisibilityEventArgs e)
        {
            var shouldStartWindowsControl = _finishViewModel.LaunchWindowsControlOnExit.HasValue && _finishViewModel.LaunchWindowsControlOnExit.Value;
            var hasUnanswered = _windowsControlWasShownAtStartup && !_finishViewModel.LaunchWindowsControlOnExit.HasValue;
            PrepareForShutdown(shouldStartWindowsControl || hasUnanswered);
            Shutdown();
        }

        /// <summary>
        /// The manager is created first because the validator comes from it and the strategy wraps
        /// it; the funded device helper reads its data from a separate information provider over
        /// the same server connection.
        /// </summary>
        private void InitializeLicensing()
        {
            _licensingManager = new LicensingManager(_serverManager);
            _licensingValidator = _licensingManager.CreateLicenseValidator();
            _licensingStrategy = new LicensingStrategy(WindowsControlProductName, _productIcon, _licensingManager);
            _licensingInformationProvider = new LicensingInformationProvider(_serverManager);
            _fundedDeviceHelper = new FundedDeviceHelper(_licensingInformationProvider);
        }

        /// <summary>
        /// Matches the requested name case-insensitively, first against the configuration step
        /// constants and then against the tutorial step constants, and opens the canonical name
        /// that was found. For example "finish" would open a constant spelled "Finish". If neither
        /// matches, only a warning is logged and the current page stays.
        /// </summary>
        private void LaunchPage(string page)
        {
            var configGuidePages = typeof(ConfigurationStepName).GetConstFieldValues<string>(true, null);
            var windowsControlTutorialPages = typeof(WindowsControlTutorialStepName).GetConstFieldValues<string>(true, null);

            string name = null;
            if (configGuidePages != null)
            {
                name = configGuidePages.FirstOrDefault(item => item.Equals(page, StringComparison.OrdinalIgnoreCase));
            }
            if (string.IsNullOrWhiteSpace(name) && windowsControlTutorialPages != null)
            {
                name = windowsControlTutorialPages.FirstOrDefault(item => item.Equals(page, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                _mainWindowViewModel.ShowMenu(name);
            }
            else
            {
                Log.WarnFormat("Requested page to open '{0}' was not found and could not be opened.", page);
            }
        }

        /// <summary>
        /// An open keyboard is hidden before the modal confirmation dialog appears. Whether gaze
        /// can drive the dialog follows the view model's CanCloseWithGaze.
        /// </summary>
        private void OnCloseCommandExecute(object parameter)
        {
            if (_serverManager.GetIsKeyboardOpen())
            {
                _serverManager.HideKeyboard();
            }

            _confirmCloseWindow = new ConfirmCloseWindow(_eyeTrackedScreenProvider)
            {
                Owner = _mainWindow,
                IsGazeEnabled = _mainWindowViewModel.CanCloseWithGaze
            };
            // ShowDialog returns a nullable bool; only an explicit true closes the menu, while
            // false or null leaves the guide open.
            var result = _confirmCloseWindow.ShowDialog();
            if (result.HasValue && result.Value)
            {
                _mainWindowViewModel.CloseMenu();
            }
        }

        /// <summary>
        /// When muting, it first records the types the user had already muted, then mutes every
        /// other type. When unmuting, it skips the recorded types, so the user's own choices
        /// survive. Example: with A already muted, muting records {A} and mutes B and C; unmuting
        /// clears B and C but leaves A muted. The whole object is assigned back so the provider
        /// receives the change.
        /// </summary>
        private void SuppressAllNotifications(bool suppress)
        {
            var suppressedNotifications = _settingsProvider.SuppressedNotifications;
            if (suppress)
            {
                _alreadySuppressedNotificationTypes = suppressedNotifications.AllSuppressedNotificationTypes;
            }

            foreach (var notificationType in SuppressedNotifications.AllNotificationTypes)
            {
                if (!_alreadySuppressedNotificationTypes.Contains(notificationType))
                {
                    suppressedNotifications.SetIsSuppressed(notificationType, suppress);
                }
            }

            _settingsProvider.SuppressedNotifications = suppressedNotifications;
        }

        /// <summary>
        /// Gives the single-instance host access to the WPF Run loop and returns its exit code.
        /// </summary>
        int ISingleInstanceApplication.Run()
        {
            return Run();
        }
    }
}
