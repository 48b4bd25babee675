using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Troubleshoot.Monitor;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Services;
using Tobii.EyeX.Troubleshoot.Statistics;
using Tobii.EyeX.Troubleshoot.ViewModels;

namespace Tobii.EyeX.Troubleshoot
{
    /// <summary>
    /// Registers the analysers, services and shell with Caliburn.Micro's container and shows the troubleshooter's
    /// main window.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private readonly SimpleContainer _container = new SimpleContainer();

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            _container.Singleton<IWindowManager, WindowManager>();
            _container.Singleton<IEventAggregator, EventAggregator>();
            _container.Singleton<IStatisticRecorder, StatisticRecorder>();
            _container.Singleton<IEyeTrackerInfoService, EyeTrackerInfoService>();
            _container.Singleton<IUsbDevicesAndDriversAnalyser, UsbDevicesAndDriversAnalyser>();
            _container.Singleton<ITobiiApplicationAnalyser, TobiiApplicationAnalyser>();
            _container.Singleton<IStreamEngineAnalyser, StreamEngineAnalyser>();
            _container.Singleton<IInteractionEngineAnalyser, InteractionEngineAnalyser>();
            _container.Singleton<IMonitorAnalyser, MonitorAnalyser>();
            _container.PerRequest<TroubleshootMainViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return _container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<TroubleshootMainViewModel>();
        }
    }
}
