using System;
using System.Linq;
using System.Windows;
using Tobii.EyeX.Client;
using Tobii.EyeX.Diagnostics.ViewModels;
using Tobii.EyeX.Diagnostics.Views;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Environment = Tobii.EyeX.Client.Environment;

namespace Tobii.EyeX.Diagnostics
{
    /// <summary>
    /// The diagnostics program: the troubleshooting wizard over a connection to the engine. An argument naming a
    /// flow type (e.g. TroubleshootLite) picks the flow; the ordinary troubleshooting flow otherwise.
    /// </summary>
    public partial class App
    {
        private const string StatisticsApplicationName = "EyeX.Diagnostics";

        private Environment _environment;
        private Context _context;
        private StatisticsRecorder _statisticsRecorder;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var flowType = FlowType.Troubleshoot;
            foreach (var argument in e.Args.Where(a => Enum.IsDefined(typeof(FlowType), a)))
            {
                flowType = (FlowType)Enum.Parse(typeof(FlowType), argument);
            }

            _environment = Environment.Initialize();
            _context = new Context(false);
            _context.EnableConnection();

            _statisticsRecorder = new StatisticsRecorder(new UsageStatisticsFactory(new AssemblyVersionProvider()));
            _statisticsRecorder.Init(StatisticsApplicationName, null);

            var deviceStatusObserver = new EngineStateObserver<EyeTrackingDeviceStatus>(_context, StatePaths.EyeTrackingState);
            var viewModel = new DiagnosticViewModel(_context, deviceStatusObserver, _statisticsRecorder, flowType);
            viewModel.Done += (sender, args) => Shutdown();

            var window = new DiagnosticsWindow { DataContext = viewModel };
            window.Closed += (sender, args) => viewModel.Close();
            MainWindow = window;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _statisticsRecorder?.Dispose();
            _context?.Dispose();
            _environment?.Dispose();
            base.OnExit(e);
        }
    }
}
