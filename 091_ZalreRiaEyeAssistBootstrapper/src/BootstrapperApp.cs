/*
 * Runs a WPF installer wizard. The constructor sets the invariant culture, opens a timestamped log
 * in the temp folder, hooks unhandled-exception logging and parses the command line, then either
 * stops early or calls Start. Start builds three page view models and asks the subclass for their
 * views and the main window. MoveNext handlers then chain the pages: license, then installation
 * progress, then finalize. The shared _showDialogBeforeExit flag decides whether closing the
 * window asks for confirmation, and each deliberate shutdown path clears it first. In silent mode
 * no window is shown, console output replaces dialogs, and the install command is executed
 * directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommandLine;
using Microsoft.Win32;
using ZalreRia.EyeAssist.Bootstrapper.Arguments;
using ZalreRia.EyeAssist.Bootstrapper.Installation;
using ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels;
using ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels.GuideViewModels;
using ZalreRia.EyeAssist.Bootstrapper.Services;
using ZalreRia.EyeAssist.Bootstrapper.Utils;

namespace ZalreRia.EyeAssist.Bootstrapper
{
    /// <summary>
    /// Subclasses supply the four views through the abstract factory methods at the end; page
    /// order, blocking checks and shutdown all live here.
    /// </summary>
    public abstract class BootstrapperApp : Application
    {
        /// <summary>
        /// Parent key under HKLM whose subkeys are scanned by CheckIfTgisInstalled for their
        /// DisplayName values.
        /// </summary>
        private const string RegistryUninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        // ProductName registered in the registry. Used for determining if blocking software are installed.
        private const string TgisProductName = "ZalreRia Gaze Interaction Software";
        /// <summary>
        /// Second display name checked the same way, ignoring case; either match blocks
        /// installation.
        /// </summary>
        private const string LegacyTgisProductName = "Tobii Gaze Interaction Software";

        /// <summary>
        /// Message boxes in interactive mode, the console service in silent mode; left unassigned
        /// when argument parsing fails, because the constructor returns before choosing.
        /// </summary>
        private readonly IDialogService _dialogService;
        
        private readonly ILogService _logService;

        private readonly IInstallationRunner _installationRunner;

        /// <summary>
        /// Always created, even when dialogs go to message boxes, because parse errors and console
        /// redirection are handled through it before the mode is known.
        /// </summary>
        private readonly ConsoleService _consoleService;

        private readonly ScreenPlanesInstaller _screenPlanesInstaller;

        private readonly string _applicationName;

        /// <summary>
        /// Passed to RegistryHelper on close to find the configuration guide executable to launch.
        /// </summary>
        private readonly string _configurationGuideRegistryKeyName;
        
        /// <summary>
        /// Starts true; while true, WindowClosing asks the user to confirm. Every intentional
        /// shutdown path sets it false first so no prompt interrupts it.
        /// </summary>
        private bool _showDialogBeforeExit = true;

        protected BootstrapperApp(string applicationName, string configurationGuideRegistryKeyName, string[] args)
        {
            _applicationName = applicationName;
            _configurationGuideRegistryKeyName = configurationGuideRegistryKeyName;
            // Sets the culture for the UI thread only; ThreadUtils below tries to set the default
            // for threads created later.
            Current.Dispatcher.Thread.CurrentCulture = CultureInfo.InvariantCulture;
            // For an application name "Eye Assist" this gives "EyeAssistInstaller_" plus the local
            // time to the second and ".txt". Spaces are removed, and two runs in the same second
            // target the same file.
            var logFileName = _applicationName.Replace(" ", string.Empty) + "Installer_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt";

            // Create Logservice first so we can log all errors
            _logService = new FileLogService(Path.Combine(Path.GetTempPath(), logFileName));
            // A failure is only logged; installation continues with just the dispatcher thread's
            // culture set.
            if (!ThreadUtils.SetDefaultThreadCulture(CultureInfo.InvariantCulture))
            {
                _logService.Error("Failed to set the default thread culture!");
            }
            // Both handlers only write a fatal log entry; neither marks the exception handled.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            // Closing the main window ends the application, so a window close is the normal exit
            // path.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            _installationRunner = new InstallationRunner(_logService);
            _consoleService = new ConsoleService();
            _screenPlanesInstaller = new ScreenPlanesInstaller(_logService);

            // Unknown arguments make parsing fail, option names match regardless of case, and
            // mutually exclusive options are enforced.
            var parser = new Parser(settings =>
            {
                settings.HelpWriter = Console.Out;
                settings.IgnoreUnknownArguments = false;
                settings.CaseSensitive = false;
                settings.MutuallyExclusive = true;
            });

            var options = new CommandLineOptions();
            // On a parse failure the callback reports the error on the console, skips the exit
            // prompt and shuts down, and the constructor then returns without building the window.
            var argumentParseSuccess = parser.ParseArgumentsStrict(args, options, () =>
            {
                var error = "Could not parse arguments: " + string.Join(" ", args);
                _consoleService.ShowErrorMessage("Parsing Error", error);
                _logService.Error(error);
                _showDialogBeforeExit = false;
                Dispatcher.Invoke(Shutdown);
            });

            if (!argumentParseSuccess)
            {
                return;
            }

            // Any process id other than -1 moves console output to that process's console. If
            // attaching fails, ChangeConsole falls back to the parent's console.
            if (options.ConsoleProcessId != -1)
            {
                _consoleService.ChangeConsole(options.ConsoleProcessId);
            }

            // These static options are read later by WindowClosing and
            // InstallationRunnerOnInstallCompleted, so they must be set before Start.
            InstallationOptions.NoStart = options.NoStart;
            InstallationOptions.NoUpdate = options.NoUpdateNotifier;
            if (!options.Silent)
            {
                _dialogService = new DialogService();
            }
            else
            {
                _dialogService = _consoleService;
            }

            // Compares the first five characters of the machine's product identifying number with
            // the two blocked identifiers and refuses to install on a match.
            if (DeviceUtils.IsRunningOn(DeviceUtils.ISeriesI13Identifier, DeviceUtils.ISeriesI16Identifier))
            {
                _logService.Error(string.Format("Not allowed to run on I-Series I-13/I-16, shutting down."));
                _dialogService.ShowErrorMessage(string.Format("Can't install {0}", _applicationName), "This software is not supported on this device!");
                _showDialogBeforeExit = false;
                // Shutting down before Start means no window is ever created; the cleared flag
                // keeps any close prompt away.
                Shutdown();
                return;
            }

            Start(options.Silent);
        }

        /// <summary>
        /// Pages are linked only through the MoveNext handlers registered here, so the license,
        /// installation, finalize order is defined by these lambdas and not by the view models.
        /// </summary>
        private void Start(bool silent)
        {
            LicenseViewModel licenseViewModel = new LicenseViewModel(_logService);
            InstallationViewModel installationViewModel = new InstallationViewModel(_installationRunner, _dialogService);
            FinalizeViewModel finalizeViewModel = new FinalizeViewModel(_installationRunner);

            UserControl licenseView = CreateLicenseView(licenseViewModel);
            UserControl installationView = CreateInstallationView(installationViewModel);
            UserControl finalizeView = CreateFinalizeView(finalizeViewModel);

            var mainWindowViewModel = new MainWindowViewModel() { Current = licenseView };
            var window = CreateMainWindow(mainWindowViewModel);

            // Runs when the install command fires. A conflicting installed product stops the whole
            // installer; otherwise the progress page is shown, screen planes are copied and the
            // runner is started.
            licenseViewModel.MoveNext += (sender, args) =>
            {
                string blockingSoftware;

                if (CheckIfTgisInstalled(out blockingSoftware))
                {
                    _dialogService.ShowErrorMessage(string.Format("Can't install {0}", _applicationName),
                        string.Format("Please uninstall {0} before installing {1}. Existing calibrations and settings will not be transfered.", blockingSoftware, _applicationName));
                    _showDialogBeforeExit = false;
                    Shutdown();
                    return;
                }

                mainWindowViewModel.Current = installationView;

                _screenPlanesInstaller.CopyScreenPlanesToProgramData();

                _installationRunner.StartInstallationProcess();
                // Adds the service start on completion; the installation page's own completion
                // handler, registered in its constructor, is what advances the wizard.
                _installationRunner.InstallCompleted += InstallationRunnerOnInstallCompleted;
            };

            // Raised after installation completes: the exit prompt is turned off and update
            // notifier auto-start is enabled. Then the finalize page is shown, or in silent mode
            // the application shuts down.
            installationViewModel.MoveNext += (sender, args) =>
            {
                // Disable close form
                _showDialogBeforeExit = false;
                // Any failure here is logged and does not stop the wizard.
                SetupUpdateNotifierAutoStart();

                if (!silent)
                {
                    mainWindowViewModel.Current = finalizeView;
                }
                else
                {
                    Dispatcher.Invoke(Shutdown);
                }
            };
            finalizeViewModel.MoveNext += (sender, args) =>
            {
                Dispatcher.Invoke(Shutdown);
            };

            window.Closing += WindowClosing;
            if (!silent)
            {
                window.Show();
            }
            else
            {
                // A silent install that ends incomplete or times out waiting for Windows Installer
                // shuts down too, as no window is there to close.
                _installationRunner.InstallationIncomplete += (sender, args) => Dispatcher.Invoke(Shutdown);
                _installationRunner.CancelInstallationWindowsInstallerServiceBusyTimeout += (sender, args) => Dispatcher.Invoke(Shutdown);
                // The install command raises the license page's MoveNext directly, so silent mode
                // goes straight to the blocking check and installation without license acceptance.
                licenseViewModel.InstallCommand.Execute(null);
            }
        }

        /// <summary>
        /// Scans every uninstall entry and returns true on the first whose DisplayName equals
        /// either blocking name, ignoring case, with blockingSoftware set to the matching constant.
        /// Entries that can't be opened or lack a DisplayName are skipped. Returns false with
        /// blockingSoftware null when nothing matches.
        /// </summary>
        private bool CheckIfTgisInstalled(out string blockingSoftware)
        {
            blockingSoftware = null;
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryUninstallPath))
            {
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    using (var subKey = key.OpenSubKey(subKeyName))
                    {
                        if (subKey == null || subKey.GetValue("DisplayName") == null)
                        {
                            continue;
                        }

                        var name = subKey.GetValue("DisplayName").ToString();
                        if (name.Equals(TgisProductName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            blockingSoftware = TgisProductName;
                        }
                        else if (name.Equals(LegacyTgisProductName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            blockingSoftware = LegacyTgisProductName;
                        }

                        // blockingSoftware can only be non-empty here through a match in this same
                        // entry, since any match returns at once.
                        if (!string.IsNullOrEmpty(blockingSoftware))
                        {
                           _logService.Error(string.Format("{0} installation is blocked because {1} is already installed.", _applicationName, blockingSoftware));
                           return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the automatic-updates flag through UpdateNotifierSettingsService. Any exception
        /// is logged and swallowed so the wizard can still move to the finalize page.
        /// </summary>
        private void SetupUpdateNotifierAutoStart()
        {
            try
            {
                var updateNotifierSettingsService = new UpdateNotifierSettingsService();
                updateNotifierSettingsService.SetAutomaticUpdatesEnabled(true);
            }
            catch (Exception ex)
            {
                _logService.Error("Failed to setup Update Notifier to auto start", ex);
            }
        }

        /// <summary>
        /// While _showDialogBeforeExit is set, the user is asked to confirm, and declining cancels
        /// the close. Otherwise any running installation is cancelled and the configuration guide
        /// is launched, unless NoStart is set or its executable is missing. Then the application
        /// shuts down. In silent mode the console service always answers yes.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            _logService.Info("Closing installer");
            if (_showDialogBeforeExit && !_dialogService.ShowOptionDialog("Exit", "Do you really want to exit the installation?"))
            {
                _logService.Info("Closing installer cancelled by user");
                e.Cancel = true;
            }
            else
            {
                // Runs on every accepted close, including after a finished installation.
                _installationRunner.CancelInstallationProcess();
                if (!InstallationOptions.NoStart)
                {
                    var path = new RegistryHelper(_configurationGuideRegistryKeyName).ConfigurationGuideExecutablePath;
                    if (File.Exists(path))
                    {
                        Process.Start(path);
                    }
                }
                Shutdown();
            }
        }

        /// <summary>
        /// Runs when installation completes and starts the Windows service named below, unless
        /// NoStart was given. Only InvalidOperationException is caught; anything else thrown by
        /// Start propagates.
        /// </summary>
        private void InstallationRunnerOnInstallCompleted(object o, InstallEventArgs installEventArgs)
        {
            if (InstallationOptions.NoStart)
            {
                return;
            }
            try
            {
                // ServiceController.Start throws InvalidOperationException when the service does
                // not exist or cannot be started; that is written to the console and the log.
                using (var serviceController = new ServiceController("Tobii Service"))
                {
                    serviceController.Start();
                }
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine(e);
                _logService.Error("Failed to start Tobii Service", e);
            }
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // If ExceptionObject is not an Exception, the as-cast yields null and only the message
            // line is logged.
            _logService.Fatal("Unhandled exception in current appdomain", unhandledExceptionEventArgs.ExceptionObject as Exception);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs)
        {
            // Handled stays false, so WPF's default handling of the exception still follows this
            // log entry.
            _logService.Fatal("Unhandled exception in dispatcher", dispatcherUnhandledExceptionEventArgs.Exception);
        }

        /// <summary>
        /// Each factory is called once by Start and should return a view bound to the given view
        /// model.
        /// </summary>
        protected abstract UserControl CreateLicenseView(LicenseViewModel licenseViewModel);

        protected abstract UserControl CreateInstallationView(InstallationViewModel installationViewModel);

        protected abstract UserControl CreateFinalizeView(FinalizeViewModel finalizeViewModel);

        protected abstract Window CreateMainWindow(MainWindowViewModel mainWindowViewModel);
    }
}
