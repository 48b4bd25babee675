/*
 * Runs the WPF update notifier process. Initialize reads the first command-line argument into mode
 * flags, starts a background heartbeat report, builds the update process and applies localized
 * resources. A non-forwarded ParseArguments call then lets VerifyStateAndStartUpdate either start
 * an update or shut down. Once started, AutomaticUpdateProcess runs on a thread-pool thread, and
 * its StateChanged events drive the UI: messages, showing the main window, and the paths to
 * ShutdownApplication. The eye-tracking host is loaded lazily on the dispatcher thread, and its
 * static HostManager is shared with the unhandled-exception handler, CloseEyeTrackingSdk and
 * CleanUp.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Briteza.Access.Metrics;
using Briteza.Shared.Common.Logging;
using Tobii.Cx.Popup.Common;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.ServiceBase;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;
using Tobii.Cx.Popup.Common.SettingsProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Common.Win32;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.UpdateNotifier.EyeControl;
using Tobii.UpdateNotifier.Presentation;
using Tobii.UpdateNotifier.UpdateProcess;
using ZalreRia.FrameworkAbstraction.Client;
using ZalreRia.FrameworkAbstraction.Client.Proxies.EyeTracking.Configuration;
using ApplicationBase = Tobii.Cx.Popup.Common.Utilities.ApplicationBase;
using PowerLineStatus = System.Windows.Forms.PowerLineStatus;
using PowerStatus = System.Windows.Forms.PowerStatus;
using Screen = System.Windows.Forms.Screen;
using SystemInformation = System.Windows.Forms.SystemInformation;
using ThreadingTasks = System.Threading.Tasks;

namespace Tobii.UpdateNotifier
{
    /// <summary>
    /// Initialize sets explicit shutdown mode, so the process keeps running without any window
    /// until a path reaches Shutdown or Environment.Exit.
    /// </summary>
    internal sealed class Application : ApplicationBase
    {
        private const string SegmentApiKey = "YOUR_SEGMENT_WRITE_KEY";

        /// <summary>
        /// These are compared against args[1] in Initialize. RestartCommandLineArg is also the
        /// argument passed when ShutdownApplication relaunches the executable.
        /// </summary>
        public const string RestartCommandLineArg = "Restart";
        public const string RestartForAdminInstallCommandLineArg = "RestartForAdminInstall";
        public const string RestartForUnlockedSoftwareCheckCommandLineArg = "RestartCheckForUnlockedSoftware";


        /// <summary>
        /// Caches the result of CanConnectToUpdateServer. Both fields are static, so the ping
        /// happens at most once per process. The checked flag is set before pinging, so a failed
        /// ping is not retried and the cached value stays false.
        /// </summary>
        private static bool _canConnectToUpdateServer;
        private static bool _canConnectToUpdateServerChecked;

        private readonly INameProvider _nameProvider;
        private readonly ISerialNumberProvider _serialNumberProvider;
        private readonly InstallHelper _installHelper;
        private readonly DiuConverter _diuConverter = new DiuConverter();
        private readonly Windows10Helper _windows10Helper;
        private readonly ISettingsProvider _settingsProvider;

        private LocalizedResourceManager _resourceManager;
        private AutomaticUpdateProcess _updateProcess;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private MainWindow _mainWindow;
        private MessageWindow _messageWindow;

        /// <summary>
        /// Set only by LoadEyeTrackingSdk, and only when the host reports the eye-tracking host
        /// initialized. While it is null, EyeTrackedScreen falls back to the primary screen.
        /// </summary>
        private IConfiguration _configuration;

        private readonly IAnalytics _analytics;

        /// <summary>
        /// Mode flags derived from args[1] in Initialize. Because _isAutomaticUpdate, _isRestart,
        /// _isRestartForAdminInstall and _isRestartForUnlockedSoftwareCheck each compare the same
        /// string against a different value, at most one of them is true.
        /// </summary>
        private bool _isRestart;
        private bool _initialized;
        private bool _isAutomaticUpdate;
        private bool _isRestartForAdminInstall;
        /// <summary>
        /// Null until IsAutomaticUpdate is first read. After that it caches whether a non-empty
        /// saved update state exists. If it is read before _updateProcess exists, false is cached
        /// and the state file is never read.
        /// </summary>
        private bool? _overrideIsAutomaticUpdate;
        private bool _isRestartForUnlockedSoftwareCheck;
        private bool _isEyeTrackingServerHelperInitialized;
        private ThreadingTasks.Task _analyticsReportTask;

        /// <summary>
        /// _windows10Helper stays null below Windows 10. BringWindowToFront tolerates this with a
        /// null-conditional call.
        /// </summary>
        public Application(INameProvider nameProvider, ISerialNumberProvider serialNumberProvider, ISettingsProvider settingsProvider, EyeTrackingServerHelper eyeTrackingServerHelper)
        {
            _nameProvider = nameProvider;
            _serialNumberProvider = serialNumberProvider;
            _settingsProvider = settingsProvider;
            // Stored in a static property, so code using Application.EyeTrackingServerHelper sees
            // the instance given to this constructor.
            EyeTrackingServerHelper = eyeTrackingServerHelper;
            _installHelper = new InstallHelper(_nameProvider);

            if (Environment.OSVersion.Version.Major >= 10)
            {
                _windows10Helper = new Windows10Helper();
            }

            _analytics = new Analytics((ILogger)null, SegmentApiKey, null, true);
        }

        /// <summary>
        /// True only for a run started with "Automatic" that has no non-empty saved update state.
        /// Example: args[1] is Automatic and the state file is non-empty, so _isAutomaticUpdate is
        /// true, the override is true, and the result is false, making the run behave as
        /// interactive.
        /// </summary>
        private bool IsAutomaticUpdate
        {
            get
            {
                if (_overrideIsAutomaticUpdate == null)
                {
                    State state = _updateProcess?.LoadStateFile();
                    _overrideIsAutomaticUpdate = state != null && !state.IsEmpty;
                }

                return (_isAutomaticUpdate && !_overrideIsAutomaticUpdate.Value);
            }
        }

        private Screen EyeTrackedScreen
        {
            get
            {
                if (_configuration == null)
                {
                    return Screen.PrimaryScreen;
                }

                return _configuration.EyeTrackedScreen;
            }
        }

        /// <summary>
        /// The first instance calls this with isForwarding false, and its call does the startup
        /// decision. A later launch forwards with isForwarding true, which only brings an already
        /// initialized window forward. If initialization has not finished yet, the forwarded call
        /// does nothing.
        /// </summary>
        public override void ParseArguments(bool isForwarding, string[] args)
        {
            nint thisAppWindow = User32.GetForegroundWindow();
            uint appThreadId = User32.GetCurrentThreadId();
            // The thread owning the current foreground window gets its input attached to this
            // thread while ShowWindow runs, so the activation happens with shared input state. The
            // finally block always detaches it again.
            uint thisAppThreadId = User32.GetWindowThreadProcessId(thisAppWindow, out _);
            try
            {
                if (isForwarding)
                {
                    User32.AttachThreadInput(thisAppThreadId, appThreadId, true);

                    if (_initialized)
                    {
                        ShowWindow();
                        return;
                    }
                }
                else
                {
                    VerifyStateAndStartUpdate();
                    _initialized = true;
                }
            }
            finally
            {
                if (isForwarding)
                {
                    _ = User32.AttachThreadInput(thisAppThreadId, appThreadId, false);
                }
            }
        }

        protected override void Initialize()
        {
            // Any unhandled dispatcher exception ends the application through the handler's
            // finally block.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;

            string[] args = Environment.GetCommandLineArgs();

            // Only args[1] is examined, because args[0] is the executable path. A missing or
            // unknown value leaves every mode flag false, which means an interactive run.
            if (args.Length > 1)
            {
                _isAutomaticUpdate = args[1] == "Automatic";
                _isRestart = args[1] == RestartCommandLineArg;
                _isRestartForAdminInstall = args[1] == RestartForAdminInstallCommandLineArg;
                _isRestartForUnlockedSoftwareCheck = args[1] == RestartForUnlockedSoftwareCheckCommandLineArg;
            }

            // Task.Run unwraps the task returned by ReportHeartbeatAnalytics, so the stored task
            // completes only when the report itself does. ShutdownApplication waits up to 2
            // seconds for it.
            _analyticsReportTask = ThreadingTasks.Task.Run(ReportHeartbeatAnalytics);

            Log.InfoFormat("Initializing {0} {1}, Automatic updates enabled: {2}", (args.Length == 0) ? string.Empty : args[0], (args.Length > 1) ? args[1] : string.Empty, _settingsProvider.AutomaticUpdatesEnabled);

            // This must exist before IsAutomaticUpdate is first read, because that getter loads
            // the state file through it.
            _updateProcess = new AutomaticUpdateProcess(_nameProvider, _serialNumberProvider);

            _messageWindow = new MessageWindow();
            _messageWindow.Message += OnBroadcastMessage;

            _resourceManager = new LocalizedResourceManager();
            _resourceManager.SetSourceAssembly(Assembly.GetExecutingAssembly());
            // Resources are chosen from the user's default locale identifier, not from the
            // thread's current culture.
            _resourceManager.ApplyResources(new CultureInfo(Kernel32.GetUserDefaultLCID()), Resources);

            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // The scheduled task is removed and recreated only when a recorded task version exists
            // and is below 1.0.0.137. The returned text holds the schtasks log and is empty when
            // nothing was done.
            var deletedTaskDuringInstall = _installHelper.ReinstallTask(new Version(1, 0, 0, 137));
            if (!string.IsNullOrEmpty(deletedTaskDuringInstall))
            {
                Log.Info("Updated task:" + Environment.NewLine + deletedTaskDuringInstall);
            }

            // The shortcut is recreated when it was last updated below 1.1.0 and this assembly's
            // version is above 1.1.0. The stored version then prevents a repeat.
            if (_installHelper.UpdateStartMenuShortcut(new Version(1, 1, 0)))
            {
                Log.InfoFormat("Updated start menu shortcut");
            }
        }

        /// <summary>
        /// Converts the screen's pixel bounds to device-independent units and puts the window's
        /// centre on the screen's centre. Example, if the conversion factor is 1: a screen with
        /// left 1920 and width 1920 and a window 600 wide gives Left = 1920 + 960 - 300 = 2580.
        /// Dispatcher.Invoke lets callers on any thread use it.
        /// </summary>
        private void CenterOnEyeTrackedScreen(Window window)
        {
            if (window == null)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                window.Left = _diuConverter.ConvertPixelToDiu(EyeTrackedScreen.Bounds.Left) + (_diuConverter.ConvertPixelToDiu(EyeTrackedScreen.Bounds.Width) / 2) - (window.Width / 2);
                window.Top = _diuConverter.ConvertPixelToDiu(EyeTrackedScreen.Bounds.Top) + (_diuConverter.ConvertPixelToDiu(EyeTrackedScreen.Bounds.Height) / 2) - (window.Height / 2);
            });
        }

        /// <summary>
        /// Recenters only the main window. CenterOnEyeTrackedScreen returns immediately while it is
        /// null.
        /// </summary>
        private void OnEyeTrackedScreenChanged(object sender, ScreenChangedEventArgs e)
        {
            CenterOnEyeTrackedScreen(_mainWindow);
        }

        /// <summary>
        /// Shows a message only when the eye-tracking host exists and is created, and otherwise
        /// logs why it could not. Errors while showing are logged. Shutdown always runs in finally.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                if (HostManager != null && HostManager.IsCreated)
                {
                    ShowMessageBoxInfo("An error occurred, view log files for error details", "OK");
                }
                else
                {
                    Log.Warn("Could not show message of unhandled error to user because the QuavaRia is " + (HostManager == null ? "null" : "not initialized"));
                }
            }
            catch (Exception ie)
            {
                Log.Warn("Error while showing message of unhandled error to user", ie);
            }
            finally
            {
                ShutdownApplication();
            }
        }

        /// <summary>
        /// Static, so the exception handler and CleanUp see the host set by LoadEyeTrackingSdk. It
        /// is null before that and again after a successful CloseEyeTrackingSdk.
        /// </summary>
        public static HostManager HostManager { get; set; } = null;

        public static EyeTrackingServerHelper EyeTrackingServerHelper { get; private set; }

        public static QuavaRiaHelper QuavaRiaHelper { get; } = new QuavaRiaHelper();

        public static Tobii.Cx.Popup.QuavaRia.Common.IQuavaRia QuavaRia => QuavaRiaHelper.QuavaRia;

        /// <summary>
        /// Runs at most once per process, on the dispatcher thread. The flag is set before the host
        /// is touched, so a later call does not retry even if the code below threw.
        /// </summary>
        private void LoadEyeTrackingSdk()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)LoadEyeTrackingSdk);
                return;
            }

            if (_isEyeTrackingServerHelperInitialized)
            {
                return;
            }
            _isEyeTrackingServerHelperInitialized = true;

            HostManager = EyeTrackingServerHelper.HostManager;

            // The screen-change subscription exists only when the eye-tracking host is
            // initialized. Otherwise windows stay centred on the primary screen.
            if (HostManager.IsEyeTrackingHostInitialized)
            {
                _configuration = HostManager.EyeTrackingHost.Configuration;
                if (_configuration != null)
                {
                    _configuration.EyeTrackedScreenChanged += OnEyeTrackedScreenChanged;
                }
            }
        }

        /// <summary>
        /// Disposes and clears HostManager on the dispatcher thread. If Dispose throws, the error
        /// is logged and HostManager keeps its reference, so CleanUp disposes it again.
        /// </summary>
        public void CloseEyeTrackingSdk()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)CloseEyeTrackingSdk);
                return;
            }

            if (HostManager != null)
            {
                try
                {
                    Log.Info("Closing EyeTracker connection...");
                    HostManager.Dispose();
                    HostManager = null;
                }
                catch (Exception ex)
                {
                    Log.Error("An error occurred when trying to gracefully close the EyeTracker client framework.", ex);
                }
            }
        }

        /// <summary>
        /// When a previous VIP user registration could not be sent and the server answers a ping,
        /// the registration is resent asynchronously while the update decision continues. An
        /// interactive run always starts the update. An automatic run starts it only when automatic
        /// updates are enabled, the last found update is more than 7 days old, and the server is
        /// reachable. Otherwise it waits for the registration and shuts down.
        /// </summary>
        private void VerifyStateAndStartUpdate()
        {
            IAsyncResult sendUserRegistrationResult = null;
            UserSettings userSettings = new UserSettings(_nameProvider);
            if (userSettings.UnableToSendVipUserRegistration && CanConnectToUpdateServer())
            {
                UserInfo userInfo = userSettings.ToUserInfo();
                // BeginInvoke runs the delegate on a pool thread. Any exception inside it is
                // caught and logged, so the wait below never sees a failure.
                sendUserRegistrationResult = new Action<UserInfo>(ui =>
                {
                    try
                    {
                        using (UserRegistrationServiceClient userRegistrationClient = new UserRegistrationServiceClient())
                        {
                            long userId = userRegistrationClient.UpdateVipUser(ui);
                            Log.InfoFormat($"Updated user {userId} registration");

                            if (userId > 0)
                            {
                                UserSettings settings = new UserSettings(_nameProvider)
                                {
                                    VipUserID = userId,
                                    UnableToSendVipUserRegistration = false
                                };
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Failed to send user registration", e);
                    }
                }).BeginInvoke(userInfo, null, null);
            }

            if (IsAutomaticUpdate)
            {
                // CanConnectToUpdateServer is evaluated last, so no ping is made when the first
                // two conditions fail. Example: an update found 3 days ago is not earlier than now
                // minus 7 days, so the run exits.
                if (_settingsProvider.AutomaticUpdatesEnabled && (userSettings.UpdateNotifierLastTimeUpdateFound < DateTime.Now.AddDays(-7)) && CanConnectToUpdateServer())
                {
                    StartUpdate();
                }
                else
                {
                    // Waiting keeps the pending registration from being cut off by shutdown. When
                    // StartUpdate is taken instead, the call continues in the background.
                    if (sendUserRegistrationResult != null)
                    {
                        sendUserRegistrationResult.AsyncWaitHandle.WaitOne();
                        sendUserRegistrationResult.AsyncWaitHandle.Close();
                    }

                    ShutdownApplication();
                }
            }
            else
            {
                StartUpdate();
            }
        }

        /// <summary>
        /// Subscribes before Begin, so no state change is missed. An interactive run shows its
        /// window first. A non-admin restarted for an admin install gets a notice and the process
        /// exits with code 1, bypassing ShutdownApplication and its cleanup.
        /// </summary>
        private void StartUpdate()
        {
            _updateProcess.StateChanged += OnUpdateProcessStateChanged;

            if (!IsAutomaticUpdate)
            {
                ShowWindow();
            }

            if (_isRestartForAdminInstall && !WindowsSecurityUtils.IsCurrentUserAdmin)
            {
                // When there is no main window, as in an automatic run, the process exits without
                // any message.
                if (Current.MainWindow != null)
                {
                    MessageBox.Show(Current.MainWindow, "You need permission to perform this action");
                }
                Environment.Exit(1);
            }
            else
            {
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    // Begin runs on a pool thread, so state changes may arrive off the dispatcher.
                    // The UI helpers called from the handler marshal to it themselves.
                    _updateProcess.Begin(_isRestart, _isRestartForAdminInstall, _isRestartForUnlockedSoftwareCheck);
                });
            }
        }

        /// <summary>
        /// Each handled terminal state ends in ShutdownApplication. States not listed here are
        /// ignored.
        /// </summary>
        private void OnUpdateProcessStateChanged(object sender, ParameterizedEventArgs<UpdateProcessState> e)
        {
            switch (e.Value)
            {
                // Any line status other than Online, including unknown, counts as being on
                // battery. BatteryLifePercent is a fraction from 0 to 1, so 0.2 is below 0.25 and
                // logs as 20. An interactive run loads the eye-tracking host first, so the message
                // can be shown when that host exists.
                case UpdateProcessState.SearchingForUpdates:
                    PowerStatus powerStatus = SystemInformation.PowerStatus;
                    if (powerStatus.PowerLineStatus != PowerLineStatus.Online && powerStatus.BatteryLifePercent < .25)
                    {
                        Log.InfoFormat("Ignoring update due to low power, LineStatus={0}, BatteryPercent={1}", powerStatus.PowerLineStatus, powerStatus.BatteryLifePercent * 100);

                        if (!IsAutomaticUpdate)
                        {
                            LoadEyeTrackingSdk();
                            if (HostManager != null)
                            {
                                ShowMessageBoxInfo((string)FindResource("Notification_BatteryLevelTooLow"), (string)FindResource("DoneView_DoneButton"));
                            }
                        }

                        ShutdownApplication();
                    }
                    break;

                case UpdateProcessState.SearchingForUpdatesDone:
                    // An interactive run reports a connection error or an up-to-date system and
                    // exits. Otherwise it stays open, because its window is already shown. An
                    // automatic run exits silently when no update exists and shows its window only
                    // now, when one does.
                    if (!IsAutomaticUpdate)
                    {
                        if (_updateProcess.ConnectionError)
                        {
                            ShowMessageBoxInfo((string)FindResource("Notification_NoConnectionToServer"), (string)FindResource("DoneView_DoneButton"));
                            ShutdownApplication();
                        }
                        else if (!_updateProcess.IsUpdateAvailable)
                        {
                            ShowMessageBoxInfo((string)FindResource("Notification_SystemIsUpToDate"), (string)FindResource("DoneView_DoneButton"));
                            ShutdownApplication();
                        }
                    }
                    else if (!_updateProcess.IsUpdateAvailable)
                    {
                        ShutdownApplication();
                    }
                    else
                    {
                        ShowWindow();
                    }
                    break;

                case UpdateProcessState.InstallingUpdatesDoneRestartRequired:
                    Log.Info("Application restart required, shutting down...");
                    // Waits one second, then relaunches with RestartCommandLineArg and shuts down.
                    Thread.Sleep(1000);
                    ShutdownApplication(true);
                    break;

                case UpdateProcessState.Done:
                case UpdateProcessState.Cancelled:
                    ShutdownApplication();
                    break;
            }
        }

        /// <summary>
        /// Success requires both a true ping result and the channel being in the Opened state. Any
        /// exception returns false. The early return still disposes the ping client through the
        /// using block.
        /// </summary>
        internal static bool CanConnectToUpdateServer()
        {
            if (!_canConnectToUpdateServerChecked)
            {
                _canConnectToUpdateServerChecked = true;

                using (Wrappers.IDisposablePingService pingService = Wrappers.WrapperFactory.GetPingServiceClient())
                {
                    ICommunicationObject asCommunicationObject = (ICommunicationObject)pingService.Channel;

                    bool pingResult;
                    try
                    {
                        pingResult = pingService.Ping();
                    }
                    catch (EndpointNotFoundException ex)
                    {
                        Log.Info("Could not connect to server.", ex);
                        return false;
                    }
                    catch (TimeoutException te)
                    {
                        Log.Warn("Timeout connecting to server, timeout.", te);
                        return false;
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Timeout connecting to server.", e);
                        return false;
                    }

                    _canConnectToUpdateServer = asCommunicationObject.State == CommunicationState.Opened && pingResult;
                }
            }

            return _canConnectToUpdateServer;
        }

        public override void LoadApplicationResources()
        {
            LoadResourceDictionary("pack://application:,,,/Tobii.UpdateNotifier;component/Application.xaml");
        }

        /// <summary>
        /// Other threads queue the call with BeginInvoke and return before the window exists. The
        /// first call on the dispatcher creates, centres, shows and brings the main window forward,
        /// provided _updateProcess exists. Later calls restore the application MainWindow if it is
        /// minimized and activate the existing window.
        /// </summary>
        private void ShowWindow()
        {
            if (Dispatcher.CheckAccess())
            {
                LoadEyeTrackingSdk();

                if (_mainWindow == null)
                {
                    if (_updateProcess != null)
                    {
                        _mainWindow = new MainWindow(_updateProcess, _nameProvider);
                        CenterOnEyeTrackedScreen(_mainWindow);
                        _mainWindow.Show();

                        BringWindowToFront();
                    }
                }
                else
                {
                    if (MainWindow != null && MainWindow.WindowState == WindowState.Minimized)
                    {
                        MainWindow.WindowState = WindowState.Normal;
                    }

                    _mainWindow.Activate();
                }

                Log.Info("UI shown");
            }
            else
            {
                Dispatcher.BeginInvoke((Action)ShowWindow);
            }
        }

        /// <summary>
        /// On Windows 10, if the launcher is visible, the helper switches away from it first. Then
        /// the window is activated and gaze activation is enabled.
        /// </summary>
        private void BringWindowToFront()
        {
            if (_windows10Helper?.IsLauncherVisible() ?? false)
            {
                _windows10Helper.SwitchToNewlyOpenedApplication();
            }

            _mainWindow.Activate();
            _mainWindow.EnableGazeActivation();
        }

        /// <summary>
        /// Handlers are detached first, so a state change arriving during shutdown does not
        /// re-enter it. The heartbeat gets up to 2 seconds. The relaunch happens before the host is
        /// closed. Shutdown runs on the dispatcher thread.
        /// </summary>
        private void ShutdownApplication(bool restart = false)
        {
            Log.Info("Shutting down application...");

            _updateProcess.StateChanged -= OnUpdateProcessStateChanged;

            if (_configuration != null)
            {
                _configuration.EyeTrackedScreenChanged -= OnEyeTrackedScreenChanged;
            }

            try
            {
                // A faulted heartbeat task makes Wait throw. That error is caught and logged here,
                // together with any dispose error.
                _analyticsReportTask.Wait(2000);
                ((IDisposable)_analytics)?.Dispose();
            }
            catch (Exception e)
            {
                Log.Error("Error disposing analytics.", e);
            }

            if (restart)
            {
                // The new process receives RestartCommandLineArg, which its Initialize turns into
                // _isRestart.
                Process.Start(Assembly.GetExecutingAssembly().Location, RestartCommandLineArg);
            }

            CloseEyeTrackingSdk();

            if (Dispatcher.CheckAccess())
            {
                Shutdown();
            }
            else
            {
                Dispatcher.Invoke((Action)Shutdown);
            }
        }

        private void OnBroadcastMessage(object sender, ParameterizedEventArgs<System.Windows.Forms.Message> e)
        {
            int msg = e.Value.Msg;
        }

        /// <summary>
        /// Disposes HostManager without clearing it and ignores any error. It then closes the
        /// update process and the notify icon if they exist.
        /// </summary>
        protected override void CleanUp()
        {
            if (HostManager != null)
            {
                try
                {
                    Log.Info("Clean up, closing server connection...");
                    HostManager.Dispose();
                }
                catch
                { } // ignored
            }

            _updateProcess?.Close();

            _notifyIcon?.Dispose();
            _notifyIcon = null;
        }

        /// <summary>
        /// Off the dispatcher, this re-enters itself through a synchronous Invoke, so the caller
        /// blocks until the dialog is closed. Gaze activation of the main window is turned off
        /// while the dialog is open and restored afterwards.
        /// </summary>
        private void ShowMessageBoxInfo(string message, string buttonText)
        {
            if (Current.Dispatcher.CheckAccess())
            {
                _mainWindow?.DisableGazeActivation();
                Presentation.Dialogs.MessageBox.Show(message, _mainWindow, buttonText);
                _mainWindow?.EnableGazeActivation();
            }
            else
            {
                Current.Dispatcher.Invoke(() =>
                {
                    ShowMessageBoxInfo(message, buttonText);
                });
            }
        }

        /// <summary>
        /// Exceptions thrown synchronously, including from Initialize, are logged and a completed
        /// task is returned. The model is the part of the serial number before the first hyphen, or
        /// the whole serial if there is none. Example: ABC-123 gives ABC. A blank serial or an
        /// error reading it reports UNKNOWN.
        /// </summary>
        private ThreadingTasks.Task ReportHeartbeatAnalytics()
        {
            try
            {
                Log.Debug("Reporting heartbeat analytics.");

                _analytics.Initialize();

                string model = "UNKNOWN";
                try
                {
                    string serialNumber = _serialNumberProvider?.SerialNumber;
                    if (!String.IsNullOrWhiteSpace(serialNumber))
                    {
                        model = serialNumber.Contains("-") ? serialNumber.Split('-')[0] : serialNumber;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not determine model of device, falling back to unknown.", e);
                }

                return _analytics.Report("heartbeat", new System.Collections.Generic.Dictionary<string, object>
                {
                    {"model", model},
                    {"platform", PlatformSerialMapping.FindPlatformNameForSerial(model)},
                    {"version", Assembly.GetExecutingAssembly().GetName().Version.ToString(4)},
                    {"branding", _nameProvider.UpdateNotifierProductName},
                    {"is_automatic_check", _isAutomaticUpdate}
                }, false);
            }
            catch (Exception e)
            {
                Log.Error("Error reporting usage metrics.", e);
            }
            return ThreadingTasks.Task.CompletedTask;
        }
    }
}
