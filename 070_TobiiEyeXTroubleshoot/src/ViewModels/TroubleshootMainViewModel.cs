/*
 * Top-level conductor that keeps one active screen and wires the services together. Its
 * constructor sets up statistics, crash counting and logging, then opens the scan page with a
 * fixed set of analysers. It subscribes to the event aggregator: screen-change messages activate a
 * newly created screen, and dialog messages show the customer support dialog. On deactivation it
 * records and submits statistics, signals StopLog listeners, clears eye data and unhooks the crash
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Web.Configuration;
using System.Windows;
using Caliburn.Micro;
using Newtonsoft.Json;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Troubleshoot.Localization;
using Tobii.EyeX.Troubleshoot.Scanning;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Services;
using Tobii.EyeX.Troubleshoot.Statistics;
using Tobii.Statistics.Client.Recorders;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class TroubleshootMainViewModel : Conductor<IScreen>.Collection.OneActive, IHandle<ChangeScreenMessage>, IHandle<OpenDialogMessage>
    {
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUsbDevicesAndDriversAnalyser _usbDevicesAndDriversAnalyser;
        private readonly IStatisticRecorder _statisticRecorder;
        private readonly ITobiiApplicationAnalyser _tobiiApplicationAnalyser;
        private readonly IStreamEngineAnalyser _streamEngineAnalyser;
        private readonly IInteractionEngineAnalyser _interactionEngineAnalyser;
        private readonly Monitor.IMonitorAnalyser _monitorAnalyser;
        private readonly IEyeTrackerInfoService _trackerInfoService;

        /// <summary>
        /// This is kept in a field so the same delegate can be removed in OnDeactivate.
        /// </summary>
        private readonly UnhandledExceptionEventHandler _unhandledExceptionHandler;

        private const string HelpCenterUrl = "https://help.vendor.example/hc/";
        
        public TroubleshootMainViewModel(IWindowManager windowManager,
            IEventAggregator eventAggregator,
            IUsbDevicesAndDriversAnalyser usbDevicesAndDriversAnalyser,
            IStatisticRecorder statisticRecorder,
            ITobiiApplicationAnalyser tobiiApplicationAnalyser,
            IStreamEngineAnalyser streamEngineAnalyser,
            IInteractionEngineAnalyser interactionEngineAnalyser,
            Monitor.IMonitorAnalyser monitorAnalyser,
            IEyeTrackerInfoService trackerInfoService)
        {
            DisplayName = LanguageResources.ScanAndFix_PrimaryHeading_Title;
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            // Subscribing here lets every screen created later reach this conductor through
            // messages.
            _eventAggregator.Subscribe(this);
            _usbDevicesAndDriversAnalyser = usbDevicesAndDriversAnalyser;
            _statisticRecorder = statisticRecorder;
            _tobiiApplicationAnalyser = tobiiApplicationAnalyser;
            _streamEngineAnalyser = streamEngineAnalyser;
            _interactionEngineAnalyser = interactionEngineAnalyser;
            _monitorAnalyser = monitorAnalyser;
            _trackerInfoService = trackerInfoService;

            // The handler only records a statistic; it does not handle or stop the crash.
            _unhandledExceptionHandler = (s, exception) =>
            {
                _statisticRecorder.Record("troubleshoot.crasched");
            };

            // Statistics and logging are set up before the scan page opens, and opening the page
            // records a statistic.
            InitStatistics();
            InitLogging();
            OpenScanAndFixPage();
        }

        private static void InitLogging()
        {
            LoggingService.Init(new Log4NetLoggerFactory());
        }

        private void InitStatistics()
        {
            StatisticsHelper.Init(_statisticRecorder, "EyeX.Troubleshoot");

            // The handler is hooked on the application domain, so any unhandled exception in the
            // process is counted.
            AppDomain.CurrentDomain.UnhandledException += _unhandledExceptionHandler;

            CommonRecorders.Create(_statisticRecorder.Statistics);
        }

        public void OpenScanAndFixPage()
        {
            _statisticRecorder.Record("troubleshoot.tab.scan.selected");
            // Each call builds a new scan page, so no earlier scan state carries over. The order
            // of this list is the order in which the full scan runs the analysers.
            ActivateItem(new ScanAndFixViewModel(_eventAggregator, new List<IComponentAnalyser> { _streamEngineAnalyser, _interactionEngineAnalyser, _usbDevicesAndDriversAnalyser, _tobiiApplicationAnalyser, _monitorAnalyser }, _statisticRecorder, _trackerInfoService));
        }

        void IHandle<ChangeScreenMessage>.Handle(ChangeScreenMessage message)
        {
            // The scan page is built with its analysers, as at start; any other target type must
            // have a public constructor taking only the event aggregator.
            if (message.ViewModelType == typeof(ScanAndFixViewModel))
            {
                OpenScanAndFixPage();
                return;
            }
            // A type without that constructor makes Activator.CreateInstance throw, and a result
            // that does not implement IScreen becomes null through as.
            ActivateItem(Activator.CreateInstance(message.ViewModelType, _eventAggregator) as IScreen);
        }

        void IHandle<OpenDialogMessage>.Handle(OpenDialogMessage message)
        {
            // Only the customer support dialog is handled, and other types are ignored. Its
            // constructor must take the parameter and then the statistic recorder.
            if (message.ViewModelType == typeof(CustomerSupportViewModel))
            {
                _windowManager.ShowDialog((Activator.CreateInstance(message.ViewModelType, message.Parameter, _statisticRecorder) as IScreen));
            }
        }

        public void ScanAndFixClick()
        {
            // This goes through the aggregator, so the message reaches Handle, which builds a
            // fresh scan page.
            _eventAggregator.PublishOnUIThread(new ChangeScreenMessage(typeof(ScanAndFixViewModel)));
        }

        public void GoToHelpCenter() => OpenDefaultBrowser(HelpCenterUrl);

        public void Cancel() => Application.Current.Shutdown();

        public void OpenDefaultBrowser(string url)
        {
            try
            {
                // Passing a URL lets the shell open it with the default handler. Failures are
                // logged, not rethrown.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                this.LogError($"Could not open uri '{url}': {ex.Message}");
            }
        }

        protected override void OnDeactivate(bool close)
        {
            // This runs on every deactivation, not only on close, and the quit statistic is
            // recorded before submission.
            _statisticRecorder.Record("troubleshoot.quit");
            _statisticRecorder.Submit();

            OnStopLog();

            Packager.CleanUpEyeData();
            AppDomain.CurrentDomain.UnhandledException -= _unhandledExceptionHandler;
            base.OnDeactivate(close);
        }
        /// <summary>
        /// This static event uses a null sender, so any listener in the process hears it. OnStopLog
        /// skips the call when no listener is attached.
        /// </summary>
        public static event EventHandler StopLog;
        private static void OnStopLog()
        {
            StopLog?.Invoke(null, EventArgs.Empty);
        }
    }
}
