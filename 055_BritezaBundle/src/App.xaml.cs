/*
 * Runs the installer application's lifecycle. OnStartup hooks global exception handlers, sets up
 * paths and file logging, and parses the command line. It then builds the localized resources, the
 * installation process and the navigator in that order, because each later step consumes objects
 * created earlier. In interactive mode a main window is shown; in silent mode installation starts
 * at once, and its Completed or Failed event ends the process with a matching exit code. Every
 * shutdown route runs HandleShutdown, which releases owned objects, deletes the bundle resources
 * folder, detaches the handlers and disposes the logger last.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Briteza.Bundle.Models;
using Briteza.Bundle.Models.Application.Launcher;
using Briteza.Bundle.Models.CommandLine;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Installation;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.Models.Localization;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;
using Briteza.Bundle.Utils.Extensions;
using Briteza.Bundle.ViewModels;
using Briteza.Bundle.ViewModels.Navigation;
using Briteza.Bundle.Views;

namespace Briteza.Bundle
{
    public sealed partial class App : IDisposable
    {
        #region Private fields

        /// <summary>
        /// These fields are all assigned during OnStartup and stay null until then, so shutdown and
        /// exception paths that can run before startup finishes reach them through null-conditional
        /// calls.
        /// </summary>
        private ILogger _logger;
        private INavigator _navigator;
        private IInstallationProcess _installationProcess;
        private IApplicationLauncher _applicationLauncher;
        private CommandLineArguments _commandLineArguments;
        private LocalizedResourceManager _localizedResourceManager;

        #endregion

        #region Public methods

        /// <summary>
        /// Does not dispose the logger, so "Finished disposing." can still be written;
        /// HandleShutdown disposes the logger after this returns.
        /// </summary>
        public void Dispose()
        {
            _logger?.Information("Disposing.");
            _installationProcess?.Dispose();
            _localizedResourceManager?.Dispose();
            _logger?.Information("Finished disposing.");
        }

        #endregion

        #region Protected methods

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Handlers are attached before anything else so failures during the remaining setup
            // are still caught; their logging is null-guarded because the logger does not exist
            // yet.
            InitializeErrorHandling();

            ShutdownMode = ShutdownMode.OnLastWindowClose;

            // Paths must be configured before logging, since InitializeLogging reads the logs
            // folder and log file paths from Config.Paths.
            Config.ConfigurePaths();
            InitializeLogging();

            // Parsed before the installation process is built, because InstallationProcess takes
            // these arguments and the Silent and Launch flags later decide the shutdown behaviour.
            _commandLineArguments = CommandLineArgumentsParser.Parse(e.Args);
            _logger.Information($"Command line arguments:\n{_commandLineArguments}");

            _applicationLauncher = new ApplicationLauncher(_logger);

            InitializeResources();
            // The navigator is configured with the installation process and launcher, so this call
            // must come before InitializeNavigator.
            InitializeInstallationProcess();
            InitializeNavigator();

            // Silent mode shows no UI; the process then ends only through the Completed or Failed
            // handlers, which call ShutdownApplication.
            if (!_commandLineArguments.Silent)
                InitializeMainWindow();

            else
                _installationProcess.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Runs cleanup before the base class finishes exiting, using the exit code passed to
            // Shutdown (for example the integer value of an installation error code in silent
            // mode).
            HandleShutdown(e.ApplicationExitCode);
            base.OnExit(e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With a dispatcher, Shutdown is marshalled onto it, which leads to OnExit and
        /// HandleShutdown. Without one, cleanup runs here directly and the process exits with the
        /// same code.
        /// </summary>
        private void ShutdownApplication(ErrorCode errorCode = ErrorCode.Success)
        {
            var exitCode = (int)errorCode;
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(() => Shutdown(exitCode));
                return;
            }

            HandleShutdown(exitCode);
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// The order matters: owned objects are disposed and the folder removed while the logger
        /// still works; handlers are detached; the logger is disposed last so every earlier step
        /// can still write to it.
        /// </summary>
        private void HandleShutdown(int exitCode)
        {
            _logger?.Information("Shutdown invoked.");

            Dispose();
            CleanupResources();
            TearDownErrorHandling();

            _logger?.Information($"Shutting down, exit code: {exitCode}");
            _logger?.Dispose();
        }

        /// <summary>
        /// Exceptions are caught and logged so a failed delete never stops the handler teardown and
        /// logger disposal that follow in HandleShutdown.
        /// </summary>
        private void CleanupResources()
        {
            var folderPath = Config.Paths.BundleResourcesFolderPath;

            try
            {
                _logger?.Information("Deleting folder: " + folderPath);

                if (folderPath.DeleteDirectory(true))
                    _logger?.Information("Done.");

                else
                {
                    _logger?.Error("Failed to delete the folder!");
                }
            }
            catch (Exception e)
            {
                _logger?.Error("Failed to delete the folder!", e);
            }
        }

        private void TearDownErrorHandling()
        {
            DispatcherUnhandledException -= OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException -= OnCurrentDomainUnhandledException;
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
        }

        private void InitializeErrorHandling()
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private void InitializeLogging()
        {
            // The folder is created first so the FileLogger can write its file inside it.
            Config.Paths.BundleLogsFolderPath.CreateDirectory();

            var compositeLogger = new CompositeLogger();

            compositeLogger.AddLogger(new FileLogger(Config.Paths.BundleLogFilePath));

            _logger = compositeLogger;
            _logger.Information("Initialized loggers.");
        }

        private void InitializeResources()
        {
            _logger.Information("Initializing resource manager.");

            _localizedResourceManager = new LocalizedResourceManager(_logger);
            // Resources are read from the assembly that defines LocalizedResourceManager.
            _localizedResourceManager.SetSourceAssembly(typeof(LocalizedResourceManager).Assembly);

            var language = InitializeBundleLanguage();
            _logger.Information("Applyng resources for language '" + language + "'");

            // The chosen language's resources go into the application's resource dictionary, where
            // TryFindResource later finds the crash message texts.
            _localizedResourceManager.ApplyResources(language, Resources);
            _logger.Information("Done.");
        }

        private void InitializeInstallationProcess()
        {
            _logger.Information("Initializing installation process.");

            _installationProcess = new InstallationProcess(_commandLineArguments, _logger);
            Config.ConfigureInstallationProcess(_logger, _installationProcess);

            _installationProcess.Failed += OnInstallationProcessFailed;
            _installationProcess.Completed += OnInstallationProcessCompleted;

            _logger.Information("Done.");
        }

        private void InitializeNavigator()
        {
            _logger.Information("Initializing navigator.");

            _navigator = new Navigator(_logger);
            Config.ConfigureNavigator(_logger, _navigator, _installationProcess, _applicationLauncher);

            _logger.Information("Done.");
        }

        private void InitializeMainWindow()
        {
            _logger.Information("Initializing main window.");

            // The window starts fully transparent; it is shown, the resolution-based font size is
            // updated, and only then made opaque, so it becomes visible only after that update has
            // run.
            MainWindow = new MainWindow(new MainWindowViewModel(_logger, _navigator))
            {
                Opacity = 0
            };

            MainWindow.Show();

            ResolutionBasedFontSizeProvider.Instance.Update();
            MainWindow.Opacity = 1;

            _logger.Information("Done.");
        }

        /// <summary>
        /// Example: for UI culture "pt-BR" with only "pt" among AvailableCultures, option 1 fails
        /// and option 2 returns "pt". If neither matches, the root language from Languages is
        /// tried, then the default application language.
        /// </summary>
        private string InitializeBundleLanguage()
        {
            var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            var parentCulture = System.Globalization.CultureInfo.CurrentUICulture.Parent;

            ////////////////////////////////////////////////////////////////////////////////////////
            // Find the best matching supported language code limiting the options to only include
            // languages that we actually translated the UI to.
            //
            // For the languages we have no translation for we will fallback to the parent language
            // if one is provided or the default language otherwise.
            ////////////////////////////////////////////////////////////////////////////////////////

            // Option 1: Current language
            if (_localizedResourceManager.AvailableCultures.Contains(cultureInfo))
                return cultureInfo.Name;

            // Option 2: Parent language
            if (_localizedResourceManager.AvailableCultures.Contains(parentCulture))
                return parentCulture.Name;

            // May be null, which the next check handles by skipping straight to the fallback.
            var rootLanguage = Languages.GetRootLanguage(cultureInfo.Name);

            // Option 3: Root language (Language with no parent)
            if (rootLanguage != null && _localizedResourceManager.AvailableCultures.Contains(new System.Globalization.CultureInfo(rootLanguage.Code)))
                return rootLanguage.Code;

            // Option 4: Fallback
            return LocalizedResourceManager.DefaultApplicationLanguage.Code;
        }

        private void OnInstallationProcessFailed(object sender, InstallationProcessFailedEventArgs args)
        {
            // A null ErrorData is logged as an empty list rather than failing the join.
            _logger.Error($"Installation failed! [Error code = {args.ErrorCode} ({(int)args.ErrorCode}), Error Data = {string.Join(", ", args.ErrorData ?? Array.Empty<string>())}, Exception = {args.Exception}]");

            // In interactive mode the failure is only logged here; the process exit code is the
            // numeric value of args.ErrorCode only in silent mode.
            if (_commandLineArguments.Silent)
            {
                _logger.Information($"Silent installation, shutting down with error code: {args.ErrorCode}");
                ShutdownApplication(args.ErrorCode);
            }
        }

        private void OnInstallationProcessCompleted(object sender, InstallationProcessCompletedEventArgs args)
        {
            _logger.Information("Installation done, finishing step: " + args.Step.Name);

            if (_commandLineArguments.Silent)
            {
                // The application is launched before shutdown, and only when requested on the
                // command line; shutdown then uses the default ErrorCode.Success.
                if (_commandLineArguments.Launch)
                {
                    _logger.Information("Silent installation, launching application.");
                    _applicationLauncher.Launch();
                }

                _logger.Information("Silent installation, shutting down.");
                ShutdownApplication();
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            _logger?.Error("Unhandled exception in Dispatcher!", args.Exception);
        }

        private void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is not always an Exception; in that case null is passed to the
            // logger.
            _logger?.Error("Unhandled exception in appdomain!", args.ExceptionObject as Exception);

            // The installation is rolled back before the message box and shutdown, so partial
            // changes are undone before the process ends.
            _installationProcess?.Rollback();

            // TryFindResource returns null when a key is missing, so the box may show an empty
            // message or title.
            var message = TryFindResource("ErrorMessageBox.Crash")?.ToString();
            var title = TryFindResource("ErrorMessageBox.Title")?.ToString();
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);

            // Cleanup runs explicitly with exit code -1, and Environment.Exit then ends the
            // process with that same code.
            HandleShutdown(-1);
            Environment.Exit(-1);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            _logger?.Error("Unobserved exception in task!", args.Exception);
            // Marks the exception as observed, logs it, and then throws the same aggregate
            // exception again from inside the handler.
            args.SetObserved();
            throw args.Exception;
        }

        #endregion
    }
}
