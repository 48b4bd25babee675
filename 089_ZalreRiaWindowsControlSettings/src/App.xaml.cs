/*
 * Runs a single-instance WPF settings application for the eye-tracking desktop control program.
 * Initialize starts and connects to the background service, builds an interaction Host with its
 * state observers, loads localized resources, and then builds the settings menu, its pages and a
 * tutorial. Command-line arguments, from the first start or forwarded later through
 * ArgumentInputDispatcher, decide whether to shut down, hide the menu, open a named page or show
 * the Start page. When the menu is shown while WindowsControlApplication is running, that program
 * is shut down and launched again when the menu hides. Dispose releases the observers and view
 * models before the Host, then the server manager and resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CommandLine;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Licensing;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Applet;
using ZalreRia.EyeAssist.Client.Contracts;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Common;
using ZalreRia.EyeAssist.Common.EyeTracker;
using ZalreRia.EyeAssist.Common.Extensions;
using ZalreRia.EyeAssist.Common.Functions;
using ZalreRia.EyeAssist.Common.StreamEngine;
using ZalreRia.EyeAssist.Foundation;
using ZalreRia.EyeAssist.Foundation.Analytics;
using ZalreRia.EyeAssist.Foundation.Configuration;
using ZalreRia.EyeAssist.Foundation.EyeTracker;
using Tobii.GazeSelection.FrameworkAbstraction;
using Tobii.GazeSelection.FrameworkAbstraction.EyeX;
using ZalreRia.EyeAssist.Foundation.Screen;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.Extensions;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.EyeAssist.Settings;
using ZalreRia.EyeAssist.Settings.ViewModels.Controls;
using ZalreRia.EyeAssist.Settings.ViewModels.EyeTracking;
using ZalreRia.EyeAssist.Settings.ViewModels.HelpAndUsage;
using ZalreRia.EyeAssist.Tutorial.Models.WindowsControl;
using ZalreRia.EyeAssist.Tutorial.ViewModels.WindowsControl;
using ZalreRia.EyeAssist.Tutorial.Views.WindowsControl;
using ZalreRia.SharedComponents;
using ZalreRia.SharedComponents.Application;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.FontSize;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.WindowsControl.Settings.Enums;
using ZalreRia.WindowsControl.Settings.ViewModels;
using ZalreRia.WindowsControl.Settings.ViewModels.Controls;
using ZalreRia.WindowsControl.Settings.ViewModels.GeneralSettings;
using ZalreRia.WindowsControl.Settings.ViewModels.Interaction;
using ZalreRia.WindowsControl.Settings.ViewModels.Keyboard;
using ZalreRia.WindowsControl.Settings.ViewModels.Taskbar;
using ZalreRia.WindowsControl.Settings.Views.GeneralSettings;
using ZalreRia.WindowsControl.Settings.Views.HelpAndUsage;
using ZalreRia.WindowsControl.Settings.Views.Keyboard;

namespace ZalreRia.WindowsControl.Settings
{
    /// <summary>
    /// Most fields are created during Initialize and stay null until then, so Dispose and
    /// ParseArguments check them for null before use.
    /// </summary>
    public class App : ApplicationBase, ISingleInstanceApplication
    {
        #region Constants

        /// <summary>
        /// Client name given to ServerManager and EyeXWpfPropertiesController, and also written
        /// into the page launch log message.
        /// </summary>
        private const string ApplicationName = "WindowsControlSettings";

        /// <remarks>500ms was not enough on some machines as of now.</remarks>
        private const int ConnectionCheckWaitDuration = 3000;

        /// <remarks>After going out of view of the Windows Control we need to wait a bit with trying to
        /// show the Settings window as some animations have not yet completed and will fight over the Z layer ordering.
        ///  500ms was not enough on some machines as of now.</remarks>
        private const int DelayedShowWaitDuration = 700;

        #endregion

        #region Fields

        /// <summary>
        /// Used only to show the could-not-connect notification when the service connection wait
        /// times out.
        /// </summary>
        private readonly SmorgasbordApplication _smorgasbordApplication = new SmorgasbordApplication();
        /// <summary>
        /// Checked through IsRunning each time the menu is shown; shut down by
        /// _hideWindowsControlAction and launched again from the MenuHidden handler.
        /// </summary>
        private readonly WindowsControlApplication _windowsControl = new WindowsControlApplication();

        /// <summary>
        /// Built once in the constructor so every ShowMenu call passes the same delegate.
        /// </summary>
        private readonly Action _hideWindowsControlAction;
        /// <summary>
        /// Created in InitializeEyeX; every state observer below comes from its States, and Dispose
        /// disconnects and disposes it only after those observers.
        /// </summary>
        private Host _host;
        /// <summary>
        /// Stays null until InitializeMenu runs, which is why ParseArguments checks it before
        /// touching MenuController.
        /// </summary>
        private EntryPoint _entryPoint;
        /// <summary>
        /// Owns the connection to the service; Initialize polls its IsConnected flag.
        /// </summary>
        private IServerManager _serverManager;
        /// <summary>
        /// Built on _serverManager and handed to almost every view model.
        /// </summary>
        private SettingsProvider _settingsProvider;
        /// <summary>
        /// Variable to see if shutdown is requested from the service or not
        /// </summary>
        private bool _isShutdownRequested;
        /// <summary>
        /// Set from the command-line option only after _entryPoint exists; read by the MenuHidden
        /// handler.
        /// </summary>
        private bool _startWindowsControlOnExit;
        /// <summary>
        /// Overwritten each time the menu is shown, recording whether _windowsControl was running
        /// right before; the MenuHidden handler relaunches it when true.
        /// </summary>
        private bool _windowsControlWasShownAtStartup;

        /// <summary>
        /// Created in InitializeResources and reapplied when a language argument arrives.
        /// </summary>
        private LocalizedResourceManager _resourceManager;

        /// <summary>
        /// Its ClientShutdownRequested event triggers the application shutdown; Dispose unhooks the
        /// handler.
        /// </summary>
        private IEyeAssistServiceCallback _serviceCallback;
        /// <summary>
        /// Wraps the screen bounds and display size observers; drives the font size provider's
        /// screen name and is given to the menu, pages and tutorial window.
        /// </summary>
        private IEyeTrackedScreenProvider _eyeTrackedScreenProvider;
        private IEyeTracker _eyeTrackerDevice;
        private IConfigurationState _eyeXConfigurationState;
        private IWpfPropertiesController _wpfPropertiesController;
        /// <summary>
        /// Delivers argument sets from later launches; set by InitializeArgumentInputDispatching.
        /// </summary>
        private ArgumentInputDispatcher _argumentInputDispatcher;

        // ViewModels
        private StartViewModel _startViewModel;

        // States and state observers
        private EngineStateObserver<bool> _profileNameViewStateObserver;
        /// <summary>
        /// Each observer in this group is created in InitializeEyeX from a fixed state path on
        /// _host.States and disposed individually in Dispose.
        /// </summary>
        private EngineStateObserver<bool> _hasFixedDisplayAreaObserver;
        private EngineStateObserver<string> _serialNumberObserver;
        private EngineStateObserver<string> _modelObserver;
        private EngineStateObserver<string> _platformTypeObserver;
        private EngineStateObserver<string> _firmwareVersionObserver;
        private EngineStateObserver<string> _activeProfileObserver;
        private EngineStateObserver<IList> _profilesObserver;
        private EngineStateObserver<Tobii.Tech.NETCommon.Mathematics.Rectangle> _screenBoundsObserver;
        private EngineStateObserver<Tobii.Tech.NETCommon.Mathematics.Size> _displaySizeObserver;
        private EngineStateObserver<EyeTrackingDeviceStatus> _deviceStatusObserver;
        private EngineStateObserver<EyeTrackingConfigurationStatus> _configurationStatusObserver;
        private EngineStateObserver<FirmwareUpdateInformation> _updateFirmwareStateObserver;
        private EngineStateObserver<GazeTracking> _gazeTrackingObserver;
        /// <summary>
        /// Built on _gazeTrackingObserver, so it is disposed before that observer.
        /// </summary>
        private GazeTrackingStateProvider _gazeTrackingStateProvider;
        private ActiveConfigurationToolsStateObserver _activeConfigurationToolsStateObserver;

        // Tutorial
        private WindowsControlTutorialWindow _tutorialWindow;
        /// <summary>
        /// Created in InitializeTutorial; HelpViewModel receives it, so the tutorial is built
        /// before the help page.
        /// </summary>
        private WindowsControlTutorialWindowViewModel _tutorialWindowViewModel;
        private ClientLog _clientLog;
        /// <summary>
        /// Needs _eyeTrackerDevice, so it is created inside InitializeSettingsPages after that
        /// device.
        /// </summary>
        private FunctionsProvider _functionsProvider;
        #endregion

        /// <summary>
        /// With OnExplicitShutdown the process only ends when Shutdown is called, so closing the
        /// settings or tutorial windows leaves it running for later forwarded arguments.
        /// </summary>
        public App()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            _hideWindowsControlAction = () =>
            {
                Log.Info("Settings menu shown and Windows Control detected as shown. Hiding Windows Control...");
                _windowsControl.Shutdown();
            };
        }

        /// <summary>
        /// Subscribes before Open so no argument set delivered after opening goes unhandled; each
        /// received set is routed to ProcessArguments as a forwarded call.
        /// </summary>
        public void InitializeArgumentInputDispatching(ArgumentInputDispatcher dispatcher)
        {
            _argumentInputDispatcher = dispatcher;
            _argumentInputDispatcher.ArgumentInputReceived += ArgumentInputDispatcherArgumentInputReceivedHandler;
            _argumentInputDispatcher.Open();
        }

        #region Overrides

        /// <summary>
        /// Releases resources in a fixed order: base first, then analytics, the service callback
        /// hook and argument dispatcher, then view models, device objects and state observers, then
        /// the Host, and last the server manager, resource manager and functions provider.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            if (disposeManaged)
            {
                AnalyticsUtil.Dispose();
                // Unhooking here keeps a late shutdown request from calling back into an
                // application that is being disposed.
                if (_serviceCallback != null)
                {
                    _serviceCallback.ClientShutdownRequested -= ServiceCallbackOnClientShutdownRequested;
                }

                if (_argumentInputDispatcher != null)
                {
                    // Closed before disposal so no further argument sets are dispatched to this
                    // instance.
                    _argumentInputDispatcher.Close();
                    _argumentInputDispatcher.Dispose();
                }

                if (_tutorialWindowViewModel != null)
                {
                    _tutorialWindowViewModel.Dispose();
                }

                if (_entryPoint != null)
                {
                    _entryPoint.Dispose();
                }

                if (_eyeTrackerDevice != null)
                {
                    _eyeTrackerDevice.Dispose();
                }

                if (_eyeXConfigurationState != null)
                {
                    _eyeXConfigurationState.Dispose();
                }

                if (_activeConfigurationToolsStateObserver != null)
                {
                    _activeConfigurationToolsStateObserver.Dispose();
                }

                if (_gazeTrackingStateProvider != null)
                {
                    _gazeTrackingStateProvider.Dispose();
                }

                if (_gazeTrackingObserver != null)
                {
                    _gazeTrackingObserver.Dispose();
                }

                if (_eyeTrackedScreenProvider != null)
                {
                    _eyeTrackedScreenProvider.Dispose();
                }

                if (_screenBoundsObserver != null)
                {
                    _screenBoundsObserver.Dispose();
                }

                if (_displaySizeObserver != null)
                {
                    _displaySizeObserver.Dispose();
                }

                if (_deviceStatusObserver != null)
                {
                    _deviceStatusObserver.Dispose();
                }

                if (_configurationStatusObserver != null)
                {
                    _configurationStatusObserver.Dispose();
                }

                if (_updateFirmwareStateObserver != null)
                {
                    _updateFirmwareStateObserver.Dispose();
                }

                if (_profileNameViewStateObserver != null)
                {
                    _profileNameViewStateObserver.Dispose();
                }
                
                if (_hasFixedDisplayAreaObserver != null)
                {
                    _hasFixedDisplayAreaObserver.Dispose();
                }
                
                if (_profilesObserver != null)
                {
                    _profilesObserver.Dispose();
                }

                if (_activeProfileObserver != null)
                {
                    _activeProfileObserver.Dispose();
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

                if (_startViewModel != null)
                {
                    _startViewModel.Dispose();
                }

                if (_wpfPropertiesController != null)
                {
                    _wpfPropertiesController.Dispose();
                }

                // The Host comes after every observer and object created from it, matching the
                // warning logged below about objects still alive in its context.
                if (_host != null)
                {
                    // Connection is disabled before disposing so no further state updates reach
                    // the observers during teardown.
                    _host.DisableConnection();
                    // A failing Host dispose is logged instead of thrown so the server manager and
                    // resource manager below are still disposed.
                    try
                    {
                        _host.Dispose();
                    }
                    catch (InteractionApiException e)
                    {
                        Log.Warn("If EyeX fails to shutdown the context then it means that some objects within are still alive and EyeX will tell you that with an ObjectLeakage message. Make sure you unhook and dispose all observers for EyeX (streams, paths etc) and dispose EyeX last.", e);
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

                if (_functionsProvider != null)
                {
                    _functionsProvider.Dispose();
                    // Cleared so a second Dispose call does not dispose the provider again.
                    _functionsProvider = null;
                }
            }
        }

        /// <summary>
        /// Order matters: the service process and server manager come first, InitializeEyeX must
        /// precede the screen provider because that provider takes two of its observers, and the
        /// menu must exist before the settings pages are added to it.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            _clientLog = new ClientLog();

            // Start and connect to the EyeAssist service
            var serverStartup = new ServerStartup(_clientLog);
            // The argument string is passed to the server process exactly as written.
            serverStartup.StartServerProcess("--nowindowscontrol");
            _serviceCallback = new EyeAssistServiceCallback();
            _serviceCallback.ClientShutdownRequested += ServiceCallbackOnClientShutdownRequested;
            _serverManager = new ServerManager(_clientLog, ApplicationName, serverStartup, _serviceCallback);

            _settingsProvider = new SettingsProvider(_serverManager);
            // Console logging follows the settings provider's console process id, both at start
            // and whenever that id changes.
            Log.LogToConsole("Windows Control Settings", _settingsProvider.ConsoleProcessId);
            _settingsProvider.ConsoleProcessIdChanged += (sender, args) => Log.LogToConsole("Windows Control Settings", args.NewValue);

            InitializeEyeX();
            InitializeResources();
            _eyeTrackedScreenProvider = new EyeTrackedScreenProvider(_host, _screenBoundsObserver, _displaySizeObserver);
            // Font sizing tracks the eye-tracked screen by device name, here for the current
            // screen and below for each later change.
            ResolutionBasedFontSizeProvider.Instance.ScreenName = _eyeTrackedScreenProvider.EyeTrackedScreen.DeviceName;
            _eyeTrackedScreenProvider.EyeTrackedScreenChanged += (sender, args) => ResolutionBasedFontSizeProvider.Instance.ScreenName = args.Screen.DeviceName;
            
            Log.Info("Checking EyeAssist service connection status...");
            // Busy-wait on the calling thread: the loop runs while elapsed time is at most
            // ConnectionCheckWaitDuration, so a connection made after 1.1s is seen on the check at
            // about 1.25s.
            var start = DateTime.UtcNow;
            var duration = TimeSpan.FromMilliseconds(ConnectionCheckWaitDuration);
            var connectionEstablished = false;
            while (DateTime.UtcNow.Subtract(duration) <= start)
            {
                if (_serverManager.IsConnected)
                {
                    Log.Info("Connection to EyeAssist service detected!");
                    connectionEstablished = true;
                    break;
                }

                Thread.Sleep(250);
            }

            // Without a connection the user is notified and shutdown is requested.
            if (!connectionEstablished)
            {
                Log.ErrorFormat("Could not connect to EyeAssist service within {0}ms. Cannot run Windows Control Settings without it. Shutting down...", ConnectionCheckWaitDuration);
                _smorgasbordApplication.ShowCouldNotConnectToEngineNotification();
                Shutdown();
            }

            // InitializeMenu creates _entryPoint, which InitializeSettingsPages needs for its Menu
            // and MenuController.
            InitializeMenu();
            InitializeSettingsPages();
            AnalyticsUtil.Setup();
        }

        /// <summary>
        /// The Error.Fatal resource is a format string receiving the application name and company
        /// name resources; an empty resource yields an empty message.
        /// </summary>
        protected override string UserMessageOnShutdownAtUnhandledException()
        {
            var userMessage = (string)Current.FindResource("Error.Fatal");

            return string.IsNullOrEmpty(userMessage) ? string.Empty : string.Format(CultureInfo.InvariantCulture, userMessage, Current.FindResource("Application.WindowsControl.Name"), Current.FindResource("Company.Name"));
        }

        /// <summary>
        /// Shutdown runs right away and returns; an empty argument list shows Start directly; every
        /// other request is collected as actions and queued with BeginInvoke so it runs later on
        /// the dispatcher thread. If parsing fails, no action is queued.
        /// </summary>
        protected override void ParseArguments(bool isForwarding, string[] args)
        {
            var argumentActions = new List<Action>();

            // Parse arguments
            var options = new CommandLineOptions();
            if (Parser.Default.ParseArguments(args, options))
            {
                if (options.Shutdown)
                {
                    Dispatcher.Invoke(Shutdown);
                    return;
                }

                // Reached only after a successful parse of an empty or missing argument list, the
                // case of a plain relaunch.
                if (args == null || args.Length == 0)
                {
                    // Showing happens only when the menu exists and is hidden, so a plain relaunch
                    // while the menu is open does nothing.
                    if (_entryPoint != null && _entryPoint.MenuController != null && !_entryPoint.MenuController.IsVisible)
                    {
                        _windowsControlWasShownAtStartup = _windowsControl.IsRunning;
                        if (_windowsControlWasShownAtStartup)
                        {
                            _entryPoint.MenuController.ShowMenu(_hideWindowsControlAction, DelayedShowWaitDuration, "Start");
                        }
                        else
                        {
                            _entryPoint.MenuController.ShowMenu("Start");
                        }
                    }
                    return;
                }

                // The flag is kept only once the menu exists, since only the MenuHidden handler
                // reads it.
                if (_entryPoint != null)
                {
                    _startWindowsControlOnExit = options.StartWindowsControlOnExit;
                }

                if (options.Hide)
                {
                    // A hide request for a menu that is already hidden is dropped.
                    if (_entryPoint != null && _entryPoint.MenuController != null && _entryPoint.MenuController.IsVisible)
                    {
                        argumentActions.Add(() => _entryPoint.MenuController.HideMenu());
                    }
                }
                else if (options.Launch.Length > 0)
                {
                    Log.InfoFormat("Launch: {0}'s {1} Settings Page", ApplicationName, options.Launch);
                    // The page name and go-to-start flag are captured now and resolved later by
                    // LaunchSettingsPage on the dispatcher.
                    argumentActions.Add(() => LaunchSettingsPage(options.Launch, options.IsGoToStartEnabled));
                }
                else
                {
                    _windowsControlWasShownAtStartup = _windowsControl.IsRunning;
                    if (_windowsControlWasShownAtStartup)
                    {
                        argumentActions.Add(() => _entryPoint.MenuController.ShowMenu(_hideWindowsControlAction, DelayedShowWaitDuration, "Start"));
                    }
                    else
                    {
                        argumentActions.Add(() => _entryPoint.MenuController.ShowMenu("Start"));
                    }
                }

                // The language is applied immediately, before the queued show actions run, so a
                // page opened by the same command line appears in the new culture.
                if (!string.IsNullOrWhiteSpace(options.Language))
                {
                    _resourceManager.ApplyResources(new CultureInfo(options.Language), Resources);
                }
            }

            foreach (var argumentAction in argumentActions)
            {
                // BeginInvoke queues actions in list order without waiting, so parsing returns
                // before any menu change happens.
                Current.Dispatcher.BeginInvoke(argumentAction);
            }
        }

        /// <summary>
        /// Resolves a page name against the string constants of WindowsControlSettingsMenuItemName,
        /// ignoring case, then shows that page, hiding _windowsControl first when it is running.
        /// </summary>
        private void LaunchSettingsPage(string page, bool isGoToStartEnabled)
        {
            var constNames = typeof(WindowsControlSettingsMenuItemName).GetConstFieldValues<string>(true);
            if (constNames == null) return;

            // The constant's own spelling is used from here on, so a request written as
            // "keyboard.keyboard" would open a page registered as "Keyboard.Keyboard" if such a
            // constant exists.
            var name = constNames.FirstOrDefault(item => item.Equals(page, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(name))
            {
                // The go-to-start flag set here lasts until the menu hides, when the MenuHidden
                // handler sets it back to true for the starting item.
                _entryPoint.Menu.SetIsGoToStartEnabledForMenuItemAndTabs(name, isGoToStartEnabled);

                _windowsControlWasShownAtStartup = _windowsControl.IsRunning;
                if (_windowsControlWasShownAtStartup)
                {
                    _entryPoint.MenuController.ShowMenu(_hideWindowsControlAction, DelayedShowWaitDuration, name);
                }
                else
                {
                    _entryPoint.MenuController.ShowMenu(name);
                }
            }
            else
            {
                // An unknown page name only logs a warning; the menu is not shown.
                Log.WarnFormat("Requested page to open '{0}' was not found and could not be opened.", page);
            }
        }

        #endregion

        #region Event Handlers

        private void ArgumentInputDispatcherArgumentInputReceivedHandler(object sender, ArgumentInputReceivedEventArgs e)
        {
            // Forwarded argument sets go through the base ProcessArguments with isForwarding set
            // to true.
            ProcessArguments(true, e.Arguments.ToArray());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Localized resources come from the Common assembly, loaded by a full name that carries
        /// the executing assembly's version, so both assemblies must share the same version number.
        /// </summary>
        private void InitializeResources()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var commonAssembly = Assembly.Load(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "ZalreRia.EyeAssist.Common, Version={0}, Culture=neutral, PublicKeyToken=null",
                    executingAssembly.GetName().Version)
                );
            _resourceManager = new LocalizedResourceManager();
            _resourceManager.SetSourceAssembly(commonAssembly);
            // Loads the resources into the application's Resources, which ApplyResources later
            // replaces when a language argument arrives.
            _resourceManager.InitializeResources(Resources);
        }

        private void InitializeFunctionsProvider()
        {
            var functionsControl = new FunctionsManager(_eyeTrackerDevice);
            _functionsProvider = new FunctionsProvider(functionsControl);
        }

        /// <summary>
        /// Re-enters itself on the dispatcher thread when called from another thread, since it
        /// builds UI objects.
        /// </summary>
        private void InitializeMenu()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(InitializeMenu);
            }
            else
            {
                _entryPoint = new EntryPoint(_eyeTrackedScreenProvider);
                _entryPoint.InitializeMenu(new WindowsControlMenuItemLogoViewModel(_resourceManager));
                // When the menu hides, the starting item gets its go-to-start flag back; unless
                // shutdown was requested, _windowsControl is relaunched if it was running when the
                // menu opened or if the command line asked for it.
                _entryPoint.MenuController.MenuHidden += (sender, args) =>
                {
                    _entryPoint.Menu.SetIsGoToStartEnabledForMenuItemAndTabs(_entryPoint.MenuController.StartingMenuItemName, true);

                    if (_isShutdownRequested)
                    {
                        return;
                    }
                    if (_windowsControlWasShownAtStartup || _startWindowsControlOnExit)
                    {
                        Log.InfoFormat("Settings menu hidden and Windows Control detected to be started. Showing Windows Control. _windowsControlWasShownAtStartup = {0}, _startWindowsControlOnExit = {1}", _windowsControlWasShownAtStartup, _startWindowsControlOnExit);
                        _windowsControl.Launch();
                    }
                };
            }
        }

        /// <summary>
        /// Device objects come first because the functions provider, entry point pages and Advanced
        /// page take them; the tutorial is built before the pages because HelpViewModel takes its
        /// view model.
        /// </summary>
        private void InitializeSettingsPages()
        {
            _eyeTrackerDevice = new EyeTrackerDevice(
                _host,
                _deviceStatusObserver,
                _gazeTrackingStateProvider,
                _serialNumberObserver,
                _modelObserver,
                _platformTypeObserver,
                _firmwareVersionObserver);
            InitializeFunctionsProvider();

            // Combines the configuration, firmware update, profile view and configuration tools
            // observers into one state object shared by the entry point pages.
            _eyeXConfigurationState = new EyeXConfigurationState(
                _host,
                _configurationStatusObserver,
                _updateFirmwareStateObserver,
                _profileNameViewStateObserver,
                _activeConfigurationToolsStateObserver);
            const string key = "se_license_key_zalreria_professional_permanent";
            // The stream engine factory is initialized before the connected eye tracker factory is
            // built and handed to the entry point pages.
            StreamEngineEyeTrackerFactory.Init();
            var connectedEyeTrackerFactory = new ConnectedEyeTrackerFactory(new LicenseKeyProvider(key));
            _entryPoint.InitializeSettingsPages(_resourceManager, _settingsProvider, _host, _eyeTrackerDevice, connectedEyeTrackerFactory, _eyeXConfigurationState, _profilesObserver, _activeProfileObserver);

            _startViewModel = new StartViewModel("Start", _entryPoint.MenuController, _settingsProvider, _resourceManager);
            // Each view is wrapped in Lazy, so it is constructed only when its page is first
            // displayed.
            _entryPoint.Menu.AddMenuItem(_startViewModel, new Lazy<FrameworkElement>(() => new Views.StartView()));

            InitializeTutorial();

            // Each dictionary lists the pages of one group, pairing a menu item name with a
            // settings key; every page in that group receives the same dictionary.
            var eyeTrackingNames = new Dictionary<string, string>
            {
                { "EyeTracking.Calibration", "Settings.EyeTracking.Calibration" },
                { "EyeTracking.Advanced", "Settings.EyeTracking.Advanced" },
            };

            var interactionNames = new Dictionary<string, string>
            {
                { "Interaction.Activation", "Settings.Interaction.Activation" },
                { "Interaction.Feedback", "Settings.Interaction.Feedback" },
            };

            var generalSettingsNames = new Dictionary<string, string>
            {
                { "GeneralSettings.General", "Settings.GeneralSettings.General" },
                { "GeneralSettings.About", "Settings.GeneralSettings.About" },
            };

            var helpAndUsageNames = new Dictionary<string, string>
            {
                { "HelpAndUsage.Help", "Settings.HelpAndUsage.Help" },
                { "HelpAndUsage.Usage", "Settings.HelpAndUsage.Usage" },
            };

            var taskbarNames = new Dictionary<string, string>
            {
                { "Taskbar.Taskbar", "Settings.WindowsControl.Taskbar" },
                { "Taskbar.Selection", "Settings.WindowsControl.Selection" },
                { "Taskbar.Zoom", "Settings.WindowsControl.Zoom" },
            };

            var keyboardNames = new Dictionary<string, string>
            {
                { "Keyboard.Keyboard", "Settings.WindowsControl.Keyboard" },
            };

            // Settings pages
            _entryPoint.Menu.AddMenuItem(
                new AdvancedViewModel("EyeTracking.Advanced", _entryPoint.MenuController, eyeTrackingNames, _serverManager, _settingsProvider, _resourceManager, _host, _deviceStatusObserver, _hasFixedDisplayAreaObserver, _activeConfigurationToolsStateObserver, _functionsProvider),
                new Lazy<FrameworkElement>(() => new Views.EyeTracking.AdvancedView()));

            _entryPoint.Menu.AddMenuItem(
                new GeneralSettingsViewModel("GeneralSettings.General", _entryPoint.MenuController, generalSettingsNames, _settingsProvider, _resourceManager),
                new Lazy<FrameworkElement>(() => new GeneralSettingsView()));
            _entryPoint.Menu.AddMenuItem(
                new AboutViewModel("GeneralSettings.About", _entryPoint.MenuController, generalSettingsNames, _settingsProvider, _serverManager, _resourceManager),
                new Lazy<FrameworkElement>(() => new Views.GeneralSettings.AboutView()));

            _entryPoint.Menu.AddMenuItem(
                new ActivationViewModel("Interaction.Activation", _entryPoint.MenuController, interactionNames, _settingsProvider, _resourceManager, _eyeTrackedScreenProvider),
                new Lazy<FrameworkElement>(() => new Views.Interaction.ActivationView()));

            _entryPoint.Menu.AddMenuItem(
                new HelpViewModel("HelpAndUsage.Help", _entryPoint.MenuController, helpAndUsageNames, _settingsProvider, _serverManager, _resourceManager, _tutorialWindowViewModel),
                new Lazy<FrameworkElement>(() => new Views.HelpAndUsage.HelpView()));
            _entryPoint.Menu.AddMenuItem(
                new ViewModels.HelpAndUsage.UsageViewModel("HelpAndUsage.Usage", _entryPoint.MenuController, helpAndUsageNames, _settingsProvider, _resourceManager),
                new Lazy<FrameworkElement>(() => new Views.HelpAndUsage.UsageView()));

            _entryPoint.Menu.AddMenuItem(
                new ZoomViewModel("Taskbar.Zoom", _entryPoint.MenuController, taskbarNames, _settingsProvider, _resourceManager),
                new Lazy<FrameworkElement>(() => new Views.Taskbar.ZoomView()));
            _entryPoint.Menu.AddMenuItem(
                new TaskbarViewModel("Taskbar.Taskbar", _entryPoint.MenuController, taskbarNames, _settingsProvider, _resourceManager, _eyeTrackedScreenProvider, _clientLog),
                new Lazy<FrameworkElement>(() => new Views.Taskbar.TaskbarView()));
            _entryPoint.Menu.AddMenuItem(
                new SelectionViewModel("Taskbar.Selection", _entryPoint.MenuController, taskbarNames, _settingsProvider, _resourceManager),
                new Lazy<FrameworkElement>(() => new Views.Taskbar.SelectionView()));

            _entryPoint.Menu.AddMenuItem(
                new KeyboardViewModel("Keyboard.Keyboard", _entryPoint.MenuController, keyboardNames, _settingsProvider, _resourceManager, _eyeTrackedScreenProvider),
                new Lazy<FrameworkElement>(() => new KeyboardView()));
        }

        private void InitializeTutorial()
        {
            // The tutorial starts at the Introduction step unless another starting item is chosen.
            _tutorialWindowViewModel = new WindowsControlTutorialWindowViewModel(_resourceManager) { DefaultStartingMenuItemName = "WindowsControl.Tutorial.Introduction" };

            var tutorialStepsProvider = new WindowsControlTutorialStepsProvider(_resourceManager);

            var tutorialSteps = tutorialStepsProvider.TutorialSteps;
            // Introduction and Finish are removed from the generic steps because they are added
            // below with their own view models and views.
            tutorialSteps.Remove("WindowsControl.Tutorial.Introduction");
            tutorialSteps.Remove("WindowsControl.Tutorial.Finish");

            // The introduction step cannot be skipped.
            var introductionStepViewModel = new WindowsControlIntroductionStepViewModel("WindowsControl.Tutorial.Introduction", _entryPoint.MenuController, _settingsProvider, _resourceManager) { IsSkipEnabled = false };

            _tutorialWindowViewModel.AddGenericMenuItems(tutorialStepsProvider.TutorialSteps, _entryPoint.MenuController, _resourceManager, _settingsProvider);
            _tutorialWindowViewModel.AddMenuItem(introductionStepViewModel, new Lazy<FrameworkElement>(() => new WindowsControlIntroductionStepView()));
            _tutorialWindowViewModel.AddMenuItem(new WindowsControlFinishStepViewModel("WindowsControl.Tutorial.Finish", _entryPoint.MenuController, _settingsProvider, _resourceManager), new Lazy<FrameworkElement>(() => new WindowsControlFinishStepView()));

            // Transitions are created in both directions between the tutorial step names taken
            // from the constants of WindowsControlTutorialStepName.
            _tutorialWindowViewModel.AddBidirectionalTransitions(typeof(WindowsControlTutorialStepName).GetConstFieldValues<string>(false, "WindowsControl.Tutorial"));

            // Showing the tutorial view model opens a dialog window and closing it closes that
            // window; see the two handlers below.
            _tutorialWindowViewModel.MenuShown += TutorialShown;
            _tutorialWindowViewModel.MenuClosed += TutorialClosed;
        }

        /// <summary>
        /// Creates the Host and every state observer from it; must run before the screen provider,
        /// device and configuration objects, which all take these observers.
        /// </summary>
        private void InitializeEyeX()
        {
            Log.Info("Initializing EyeX...");
            _host = new Host();

            _screenBoundsObserver = _host.States.CreateScreenBoundsObserver();
            _displaySizeObserver = _host.States.CreateDisplaySizeObserver();
            _deviceStatusObserver = _host.States.CreateEyeTrackingDeviceStatusObserver();

            _gazeTrackingObserver = _host.States.CreateGazeTrackingObserver();
            _gazeTrackingStateProvider = new GazeTrackingStateProvider(_gazeTrackingObserver);

            _profilesObserver = _host.States.CreateStateObserver<IList>("eyeTracking.profiles");
            _activeProfileObserver = _host.States.CreateUserProfileNameObserver();
            _serialNumberObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.serialnumber");
            _modelObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.modelname");
            _platformTypeObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.platformType");
            _firmwareVersionObserver = _host.States.CreateStateObserver<string>("eyeTracking.info.firmwareversion");
            _profileNameViewStateObserver = _host.States.CreateStateObserver<bool>("signal.configflow.newprofileviewactive");
            _hasFixedDisplayAreaObserver = _host.States.CreateStateObserver<bool>("eyeTracking.info.hasfixeddisplayarea");
            _updateFirmwareStateObserver = _host.States.CreateStateObserver<FirmwareUpdateInformation>("signal.firmwareUpdate.firmwareUpdate");
            _configurationStatusObserver = _host.States.CreateStateObserver<EyeTrackingConfigurationStatus>("eyeTracking.configurationStatus");

            _activeConfigurationToolsStateObserver = new ActiveConfigurationToolsStateObserver(_host.Context);

            // Sets a static controller shared by all WPF region properties and also keeps it in a
            // field so Dispose can release it.
            WpfRegionProperties.WpfPropertiesController = _wpfPropertiesController = new EyeXWpfPropertiesController(_host, ApplicationName);
            Log.Info("EyeX initialized.");
        }

        /// <summary>
        /// The flag is set before queuing Shutdown so that a menu hide during shutdown does not
        /// relaunch _windowsControl; BeginInvoke moves the shutdown onto the dispatcher thread.
        /// </summary>
        private void ServiceCallbackOnClientShutdownRequested(object sender, EventArgs eventArgs)
        {
            Log.Info("Shutdown requested from the server.");
            _isShutdownRequested = true;
            Current.Dispatcher.BeginInvoke(new Action(Shutdown));
        }

        /// <summary>
        /// A visible tutorial window is left alone; a hidden leftover one is closed and replaced by
        /// a new dialog owned by the settings window.
        /// </summary>
        private void TutorialShown(object sender, EventArgs e)
        {
            if (_tutorialWindow != null)
            {
                if (_tutorialWindow.IsVisible) { return; }

                _tutorialWindow.Close();
                _tutorialWindow = null;
            }

            _tutorialWindow = new WindowsControlTutorialWindow(_eyeTrackedScreenProvider)
            {
                DataContext = _tutorialWindowViewModel,
                Owner = _entryPoint.SettingsWindow,
                ShowInTaskbar = false
            };

            // ShowDialog blocks this handler until the tutorial window closes.
            _tutorialWindow.ShowDialog();
        }

        /// <summary>
        /// Closes the window only when one exists, so repeated close events are harmless.
        /// </summary>
        private void TutorialClosed(object sender, EventArgs e)
        {
            if (_tutorialWindow != null)
            {
                _tutorialWindow.Close();
                _tutorialWindow = null;
            }
        }

        #endregion

        #region ISingleInstanceApplication Implementation

        /// <summary>
        /// Explicit implementation that forwards to the base Run and returns its exit code.
        /// </summary>
        int ISingleInstanceApplication.Run()
        {
            return base.Run();
        }

        #endregion
    }
}
