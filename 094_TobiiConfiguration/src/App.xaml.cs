using System;
using System.Windows;
using Autofac;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.ResourceHandling;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.Contract;
using Tobii.Configuration.InteractionEngine;
using Tobii.Configuration.Logging;
using Tobii.Configuration.TestModules;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeTracking.Integration.Framework.TestModule;

namespace Tobii.Configuration
{
    /// <summary>
    /// Starts the flow the command line asks for and exits with its ConfigurationResult.
    /// </summary>
    public partial class App
    {
        private IContainer _container;
        private ForcedDebugLoggingHelper _forcedDebugLoggingHelper;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LoggingService.Init(new Log4NetLoggerFactory());
            Tech.NETCommon.Logging.LoggingService.Init(new Tech.NETCommon.Logging.Log4NetLoggerFactory());
            _forcedDebugLoggingHelper = new ForcedDebugLoggingHelper();
            _forcedDebugLoggingHelper.Start();

            if (!ApplicationConfiguration.TryParse(e.Args, out var configuration))
            {
                this.LogError($"Unsupported command line arguments '{string.Join(" ", e.Args)}'");
                Shutdown((int)ConfigurationResult.ArgumentError);
                return;
            }

            _container = Bootstrapper.CreateContainer(new ApplicationDispatcherInvoker());
            LoggingHelper.Init(null, _container);
            LoggingHelper.AddWpfHandler(this);
            ResourceDictionaryResolver.Init(_container.Resolve<IResourceDictionaryMgr>());
            ResourceDictionaryResolver.ResolveStyles();
            StartTestHooks();

            var mainModel = _container.Resolve<MainModel>();
            mainModel.Close += (sender, args) => Dispatcher.Invoke(() => Shutdown(Environment.ExitCode));
            mainModel.Run(configuration);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _container?.Dispose();
            _forcedDebugLoggingHelper?.Stop();
            base.OnExit(e);
        }

        /// <summary>
        /// The UI automation test modules answer commands through the interaction engine, once it
        /// is connected.
        /// </summary>
        private void StartTestHooks()
        {
            var commandMessenger = _container.Resolve<ICommandMessenger>();
            var calibrationProcessViewModel = _container.Resolve<CalibrationProcessViewModel>();
            _container.Resolve<InteractionEngineConnector>().TryEnableConnection().ContinueWith(connected =>
            {
                if (!connected.Result)
                {
                    this.LogInfo("No interaction engine connection; the test modules are not started");
                    return;
                }
                commandMessenger.RegisterTestModule(new BaseTestModule());
                commandMessenger.RegisterTestModule(new CalibrationTestModule(calibrationProcessViewModel));
                commandMessenger.Run();
            });
        }
    }
}
