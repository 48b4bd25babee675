/*
 * Entry point of the WPF application that hosts the engine. Main can switch the process to the
 * Windows pseudo-locale and then runs the application loop. OnStartup sets up logging, crash
 * reporting and exception handlers, then claims a single-instance mutex. If the mutex is not
 * claimed, it shuts down before anything is composed. Otherwise it applies the forced debug level
 * and builds the dependency container through the InitComposition callback. It then creates the
 * engine, resolves the statistics recorder and subscribes to version state changes for logging.
 * OnExit tears down the composition and disposes the recorder, tolerating the early-exit path
 * where these were never created.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Tobii.Engine.Interop;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Application;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Common.Threading;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Core;
using Tobii.EyeX.Engine.Utils;
using Tobii.JalmeTro.Engine;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Engine
{
   public class Program : Application
   {
      [STAThread]
      static void Main(string[] args)
      {
         // Linq Contains matches the argument exactly and case-sensitively. The cultures are set
         // before Run, so threads created afterwards inherit them by default.
         if (args.Contains("/UsePseudoLocale"))
         {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("qps-ploc");
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("qps-ploc");
         }

         // Run blocks until the application shuts down. OnStartup and OnExit are raised from
         // inside it.
         new Program().Run();
      }

      #region IoC

      /// <summary>
      /// Lets services resolved from the container reach the UI thread's dispatcher without
      /// depending on Application.
      /// </summary>
      private class UiDispatcherProvider : IUiDispatcherProvider
      {
         public Dispatcher UiDispatcher { get; set; }
      }

      /// <summary>
      /// Invoked by Composition.Initialize. It must set _engineComposer, because OnStartup calls
      /// CreateEngine on it right after initialization.
      /// </summary>
      private void InitComposition(IServiceCollection serviceCollection)
      {
         _engineComposer = new EngineComposer(_appSettings, new CurrentEngineFilePaths());
         _engineComposer.ConfigureCatalog(serviceCollection);

         // Dispatcher is this Application's dispatcher, which belongs to the thread that called
         // Run.
         serviceCollection.AddSingleton<IUiDispatcherProvider>(new UiDispatcherProvider() { UiDispatcher = Dispatcher });
         serviceCollection.AddSingleton<IRegistryMonitorFactory, RegistryMonitorFactory>();
         serviceCollection.AddSingleton<ISystemInformationFactory, SystemInformationFactory>();
         serviceCollection.AddSingleton<IConfigApplicationLauncher, ConfigApplicationLauncher>();
      }

      #endregion

      #region OVERRIDES OF APPLICATION

      /// <summary>
      /// Called when the application starts.
      /// </summary>
      protected override void OnStartup(StartupEventArgs e)
      {
         // Logging is initialized before the handlers are attached, so that the handlers and every
         // later step can log.
         LoggingService.Init(new Log4NetLoggerFactory());
         HockeyApp.Init(_appSettings.GetValueOrDefault<string>("HockeyAppIdentifier"));
         AppDomain.CurrentDomain.UnhandledException += HandleUnhandledExceptions;
         DispatcherUnhandledException += HandleDispatcherUnhandledExceptions;

         // When another instance owns the mutex, or access to it is denied, Shutdown is only
         // requested, so the method has to return here itself. In that case nothing is composed
         // and base.OnStartup is skipped.
         if (!TryInitializeMutex())
         {
            return;
         }

         new WindowsInstrumentation().RawValue(CounterEnum.ET2STATUS, (int)Tobii_ET2_Status.ET2STATUS_INTEGER_NOT_CONNECTED);

         // A failure while reading the forced debug level is logged, and startup continues at the
         // default level.
         try
         {
            _forcedDebugLoggingHelper.Start();
         }
         catch (Exception exception)
         {
            this.LogInfo("Error while setting a forced debug level", exception);
         }

         this.LogInfo("App startup begin");

         // Composition must be complete before CreateEngine, InitStatistics and the state logging,
         // all of which resolve services from the container.
         Composition.Initialize(InitComposition);

         _engine = _engineComposer.CreateEngine();

         InitStatistics();

         this.LogInfo("Statistics initialized");

         InitializeStateChangesLogging();

         this.LogInfo("State changes logging initialized");

         base.OnStartup(e);

         this.LogInfo("Startup done");
         StatisticRecorderWrapper.Record("app.startup");
      }

      void InitializeStateChangesLogging()
      {
         IStateManager stateManager = Composition.ResolveInstance<IStateManager>();

         SetupLoggingForStateEntry(stateManager, "engine.info.version", "Engine version: {0}");
         SetupLoggingForStateEntry(stateManager, "eyeTracking.info.firmwareversion", "Firmware version: {0}");
      }

      /// <summary>
      /// Logs the current value once, then logs every later change. Null or empty values are
      /// skipped. For example, the caption "Engine version: {0}" with the value "1.2" logs "Engine
      /// version: 1.2".
      /// </summary>
      void SetupLoggingForStateEntry(IStateManager stateManager, string statePath, string loggingCaption)
      {
         string value = stateManager.GetStateValueOrDefault<string>(statePath);
         if (!String.IsNullOrEmpty(value))
         {
            this.LogInfo(String.Format(loggingCaption, value));
         }

         stateManager.CreateSimpleStateChangedNotifier<string>(statePath, (newValue) => {
            if (!String.IsNullOrEmpty(newValue))
            {
               this.LogInfo(String.Format(loggingCaption, newValue));
            }
         });
      }

      protected override void OnExit(ExitEventArgs e)
      {
         try
         {
            // A single catch covers all of shutdown, so if base.OnExit throws, the recorder is not
            // disposed. The "?." handles the early-exit path, where InitStatistics never ran.
            CleanUp();

            base.OnExit(e);
            StatisticRecorderWrapper.Record("app.shutdown.done");
            _statisticRecorder?.Dispose();
         }
         catch (Exception exception)
         {
            this.LogWarning("Shutdown error", exception);
         }
      }

      #endregion

      #region PRIVATE IMPLEMENTATION DETAILS

      private SingleInstanceApplicationMutex _siaMutex;

      private readonly AppSettingsPropertyBag _appSettings = AppSettingsPropertyBag.Shared;
      private StatisticRecorderWrapper _statisticRecorder;

      private EngineComponent _engine;

      private readonly ForcedDebugLoggingHelper _forcedDebugLoggingHelper = new ForcedDebugLoggingHelper();

      private EngineComposer _engineComposer;

      private bool TryInitializeMutex()
      {
         try
         {
            // If the constructor throws anything other than UnauthorizedAccessException, the
            // exception propagates out of OnStartup.
            _siaMutex = new SingleInstanceApplicationMutex(true);
         }
         catch (UnauthorizedAccessException)
         {
            Shutdown();
            return false;
         }

         if (!_siaMutex.IsFirstInstance)
         {
            Shutdown();
            return false;
         }

         return true;
      }

      private void CleanUp()
      {
         this.LogInfo("Cleaning up application");
         try
         {
            // UnInitialize also runs on the early-exit path, where composition was never
            // initialized; any exception is logged so that exit continues.
            Composition.UnInitialize();
         }
         catch (Exception exception)
         {
            this.LogInfo("Composition.UnInitialize() threw exception", exception);
         }
         this.LogInfo("Clean up finished");
      }

      private void InitStatistics()
      {
         _statisticRecorder = Composition.ResolveInstance<StatisticRecorderWrapper>();
      }

      private void HandleUnhandledExceptions(object sender, UnhandledExceptionEventArgs args)
      {
         this.LogError("Unhandled exception", (Exception)args.ExceptionObject);
      }

      private void HandleDispatcherUnhandledExceptions(object sender, DispatcherUnhandledExceptionEventArgs args)
      {
         // Handled is left false, so WPF's default handling of the exception still applies after
         // it is logged.
         this.LogError("Unhandled dispatcher exception", args.Exception);
      }

      #endregion

      private void EyeTrackerSleepMode()
      {
         // The signal is set only if the engine was created, because the state manager comes from
         // the container composed at startup.
         if (_engine != null)
         {
            var stateManager = Composition.ResolveInstance<IStateManager>();
            stateManager.SetStateValue("signal.ShuttingDown", true);
         }
      }

      private void OnExitRequestReceived(object sender, EventArgs args)
      {
         this.LogInfo("Application exit has been triggered.");
         // Queues the shutdown on the dispatcher and returns at once, so the handler does not wait
         // for OnExit.
         this.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
      }
   }
}
