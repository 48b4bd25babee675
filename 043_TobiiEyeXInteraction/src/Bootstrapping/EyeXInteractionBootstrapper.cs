/*
 * Starts and stops the desktop interaction application. The constructor allows only one running
 * instance and waits for a global installation mutex. Configure fills the Castle Windsor container
 * through a fixed series of installers. OnStartup then resolves services from the container to
 * start statistics, feature modules, IPC servers, the highlight overlay, the eye-tracking
 * connection and mouse input. OnExit undoes that work only when OnStartup reached its end. It
 * stops the IPC servers and halts features before disposing input and statistics, and the fields
 * hold the resolved services between startup and exit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Statistics;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Core.Screentime;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Processes;
using TemporaryCommon = Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public partial class EyeXInteractionBootstrapper : ApplicationBootstrapper
    {
        /// <summary>
        /// Set as the last setup step of OnStartup. It stays false if any earlier step throws,
        /// which makes OnExit skip all teardown.
        /// </summary>
        private bool _isInitialized;
        private IUserSettings _userSettings;
        private MouseAcquireManager _mouseAcquireManager;
        private IFeatureToggler _featureToggler;
        private Tobii.Interaction.Model.IContext _context;
        private HighlightWindow _highlightWindow;
        private IStatisticsRecorder _statisticsRecorder;
        private IInteractionSettingsIpcServer _userSettingsServer;
        private IScreentimeIpcServer _screentimeIpcServer;
        private IDiagnosticsProvider _diagnosticsProvider;

        public EyeXInteractionBootstrapper()
        {
            // If another instance already runs under this identifier, the new process shuts the
            // application down and returns without entering the mutex wait below.
            if (!IsOnlyRunningInstanceOfApplication("AAA5F187-36DA-4F84-B867-5FEEE455E1D5"))
            {
                Application.Shutdown();
                return;
            }

            var success = false;
            // Sleeps one second before each attempt and repeats until TryGetGlobalMutex succeeds.
            // The constructor therefore blocks for as long as another process holds the
            // installation mutex, and even with no contention it waits at least one second.
            do
            {
                Thread.Sleep(1000);
                success = TemporaryCommon.MutexHelpers.TryGetGlobalMutex(TemporaryCommon.MutexHelpers.InstallationMutex);
            } while (!success);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Any exception is logged and swallowed, so later steps do not run and _isInitialized
            // stays false.
            try
            {
                base.OnStartup(sender, e);

                TemporaryCommon.MouseCursorUtils.ResetAllDefaultCursors();

                // User settings must be resolved before SetUiLanguage, which reads the culture
                // from them, and before InitHighlightView, which reads the highlight setting.
                _userSettings = Container.Resolve<IUserSettings>();
                _statisticsRecorder = Container.Resolve<IStatisticsRecorder>();
                _diagnosticsProvider = Container.Resolve<IDiagnosticsProvider>();
                SetUiLanguage(_userSettings.Localization.CultureInfo);

                Container.Resolve<IExtendedSettings>().RegisterForChangeOf(settings => settings.EmulationEnabled, HandleEmulationEnabledChanged);
                // Called once directly so the current emulation state is logged at startup, not
                // only after it first changes.
                HandleEmulationEnabledChanged();

                // Statistics are initialized before the first Record call so that "app.startup"
                // goes to an initialized recorder.
                InitStatistics();

                _statisticsRecorder.Record("app.startup");

                _featureToggler = Container.Resolve<IFeatureToggler>();
                // Registers modules and features with the toggler. The toggler's Run call further
                // down comes after this registration and after the IPC servers and highlight view
                // are set up.
                FeatureBootstrapper.Run(_featureToggler, Container, _statisticsRecorder);

                Container.Resolve<IExperienceApplicationFirstTimeStarter>().WaitForInstallationAndLaunch();

                _userSettingsServer = Container.Resolve<IInteractionSettingsIpcServer>();
                _userSettingsServer.Run();

                _screentimeIpcServer = Container.Resolve<IScreentimeIpcServer>();
                _screentimeIpcServer.Run();

                InitHighlightView();

                _featureToggler.Run();

                EnableEyeTracking();
                EnableInput();

                _isInitialized = true;

                StartTaskForEventThatTerminateEyeXInteraction();

                this.LogInfo("Bootstrapper completed");
            }
            catch (Exception e1)
            {
                this.LogError("Exception in OnStartup() caught:", e1);
            }
        }

        /// <summary>
        /// Reads the setting fresh from the container on each call and only logs it. A warning is
        /// added when emulation is on while the domain check reports false.
        /// </summary>
        private void HandleEmulationEnabledChanged()
        {
            var emulationEnabled = Container.Resolve<IExtendedSettings>().EmulationEnabled;

            this.LogInfo($"Emulation enabled  = {emulationEnabled}");

            if (emulationEnabled && !TemporaryCommon.DomainHelper.IsTobiiComputer)
            {
                this.LogWarning("Emulation is active but we are not on Tobii Domain, make sure this is by intention!!");
            }
        }

        private void StopExtensions()
        {
            _userSettingsServer.Halt();
            _screentimeIpcServer.Halt();
        }

        private void InitStatistics()
        {
            // Init runs before the crash handlers below are attached, so a crash recorded by them
            // uses an initialized recorder.
            _statisticsRecorder.Init("interactions", new ProcessUserHelper(), "");

            AppDomain.CurrentDomain.UnhandledException += (s, exception) =>
            {
                _statisticsRecorder.Record("app.crashed");
            };

            Application.DispatcherUnhandledException += (s, exception) =>
            {
                _statisticsRecorder.Record("app.crashed");
            };

            // The null-conditional call skips module startup if Resolve returns null.
            Container.Resolve<IStatisticsModuleManager>()?.OnStartup();
        }

        private void InitHighlightView()
        {
            var highlightDisplay = Container.Resolve<IHighlightDisplay>();
            // Picks the debug circle when UseDebugHighlight is true and the normal circle
            // otherwise. The change registration below reapplies the same choice whenever that
            // setting changes.
            highlightDisplay.Style = _userSettings.GazeSelect.UseDebugHighlight
                ? HighlightStyle.DebugCircle
                : HighlightStyle.HighlightCircle;

            _userSettings.RegisterForChangeOf(x => x.GazeSelect.UseDebugHighlight, () =>
            {
                highlightDisplay.Style = _userSettings.GazeSelect.UseDebugHighlight
                    ? HighlightStyle.DebugCircle
                    : HighlightStyle.HighlightCircle;
            });

            _highlightWindow = new HighlightWindow(highlightDisplay,
                Container.Resolve<TemporaryCommon.IEyeTrackingScreenProvider>());
        }

        private void EnableEyeTracking()
        {
            _context =
                Container.Resolve<Tobii.Interaction.Model.IContext>();
            _context.EnableConnection();
        }

        private void EnableInput()
        {
            // Input acquisition runs on its own dispatcher worker thread. It combines the keyboard
            // state reader with the aggregated acquisition profile resolved from the container.
            _mouseAcquireManager = new MouseAcquireManager(
                new DispatcherWorkerThread("Mouse Acquire Input thread"),
                Container.Resolve<Tech.NETCommon.Input.Keyboard.IKeyboardStateReader>(),
                Container.Resolve<Interaction.Foundation.Input.AggregatedAcquisitionProfile>());
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Cannot break this into smaller pieces")]
        protected override void Configure()
        {
            // The base configuration runs first, before the log messages and installers below.
            base.Configure();

            this.LogInfo($"Interaction version {Assembly.GetExecutingAssembly().GetName().Version} started.");
            this.LogInfo("Bootstrapper initiated");

            this.LogInfo(
                $"Supported rendering tier of this computer is {RenderCapability.Tier >> 16}.");

            // Installers run in this order, so later installers can rely on registrations made by
            // earlier ones.
            Container.Install(new CoreInstaller());

            Container.Install(new FoundationInstaller(Host));
            Container.Install(new EyeXInteractionInstaller());

            Container.Install(new Foundation.Constraints.CoreConstraintsFactoriesInstaller());
            Container.Install(new FoundationConstraintsFactoriesInstaller());

            Container.Install(new StatisticsInstaller());

            // Resolved eagerly so the component is constructed during configuration instead of on
            // first use.
            Container.Resolve<LastConnectedDeviceStorage>();
        }


        protected override void OnExit(object sender, EventArgs e)
        {
            try
            {
                // There is nothing to undo when startup did not finish, so base.OnExit and
                // disposal of the statistics recorder are skipped too.
                if (!_isInitialized)
                {
                    return;
                }

                StopExtensions();

                this.LogInfo($"Halting all features");
                // The async halt runs on a thread-pool thread and is waited on synchronously. Its
                // continuations therefore do not need the calling thread, which is blocked here.
                Task.Run(async () =>
                {
                    await _featureToggler.Halt();
                }).GetAwaiter().GetResult();

                _mouseAcquireManager?.Dispose();

                base.OnExit(sender, e);

                // The recorder is disposed after base.OnExit, as the final teardown step.
                _statisticsRecorder.Dispose();
            }
            catch (Exception exception)
            {
                this.LogWarning("Exception while disposing bootstrapper", exception);
            }
        }
    }
}
