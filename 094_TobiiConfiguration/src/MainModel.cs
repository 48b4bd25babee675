/*
 * Picks a configuration flow for the requested flow type, runs it against the configured eye
 * tracker URL, and turns the flow's outcome into the process exit code before raising Close. Run
 * creates the flow through the factory and starts MonitorForUnexpectedEyeTrackerDisconnection on a
 * long-running task. It then subscribes to Done and starts the flow. A null flow or any exception
 * on that path closes with ConfigurationResult.Fail. Dispose signals _stopMonitoring and disposes
 * the flow, and CloseOnDispatcher raises Close on the WPF dispatcher thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Tobii.Configuration.ConfigurationFlows;
using Tobii.Configuration.Contract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Configuration
{
    public partial class MainModel : DisposableBase
    {
        private readonly IConfigurationFlowFactory _configurationFlowFactory;
        /// <summary>
        /// Current flow, assigned by Run and disposed and cleared by Dispose.
        /// </summary>
        private IConfigurationFlow _configurationFlow;

        public MainModel(IConfigurationFlowFactory configurationFlowFactory)
        {
            _configurationFlowFactory = configurationFlowFactory;
        }

        /// <summary>
        /// Raised only after Environment.ExitCode has been set, so a handler already sees the final
        /// result code.
        /// </summary>
        public event EventHandler Close;

        /// <summary>
        /// Forwards the flow's own result, so the exit code reflects how the flow ended rather than
        /// a fixed success value.
        /// </summary>
        private void ConfigurationFlowOnDone(object sender, ConfigurationResultEventArgs eventArgs)
        {
            CloseApplication(eventArgs.ConfigurationResult);
        }

        public void Run(ApplicationConfiguration configuration)
        {
            try
            {
                // CreateFlow throws NotSupportedException for an unknown flow type, and the catch
                // below turns that into a Fail exit.
                _configurationFlow = CreateFlow(configuration);

                // A factory that returns null ends the run with Fail before any monitoring is
                // started or any handler is attached.
                if (_configurationFlow == null)
                {
                    CloseApplication(ConfigurationResult.Fail);
                    return;
                }

                // Fire-and-forget: the task is not awaited, and LongRunning asks the scheduler for
                // a dedicated thread instead of holding a pool thread.
                Task.Factory.StartNew(MonitorForUnexpectedEyeTrackerDisconnection, TaskCreationOptions.LongRunning);

                // Subscribing before Run means a Done raised synchronously inside Run is still
                // handled.
                _configurationFlow.Done += ConfigurationFlowOnDone;

                _configurationFlow.Run(configuration.EyeTrackerUrl);
            }
            catch (Exception exc)
            {
                HandleException(exc, "MainVieModel: Failed running configuration flow");
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            // The finalizer path does nothing; stopping the monitor and disposing the flow happen
            // only on an explicit Dispose.
            if (!disposeManaged)
            {
                return;
            }

            _stopMonitoring.Set();

            // The flow can still be null if Run never assigned it, and clearing the field makes a
            // second Dispose skip it.
            if (_configurationFlow != null)
            {
                _configurationFlow.Dispose();
                _configurationFlow = null;
            }
        }

        private void HandleException(Exception exc, string message)
        {
            this.LogError(message, exc);
            CloseApplication(ConfigurationResult.Fail);
        }

        private void CloseApplication(ConfigurationResult errorCode)
        {
            Environment.ExitCode = (int)errorCode;
            // With no subscribers, only the exit code is changed.
            Close?.Invoke(this, EventArgs.Empty);
        }

        private IConfigurationFlow CreateFlow(ApplicationConfiguration configuration)
        {
            // Five flow types share CreateCalibrationFlow and differ only in CalibrationType; for
            // example, ImprovedCalibration maps to UsingATrackbox and Calibration maps to
            // Original.
            switch (configuration.FlowType)
            {
                case FlowType.Calibration:
                    return _configurationFlowFactory.CreateCalibrationFlow(Common.Calibration.CalibrationType.Original);
                case FlowType.DisplaySettings:
                    return _configurationFlowFactory.CreateSetupDisplayConfigurationFlow();
                case FlowType.NewProfile:
                    return _configurationFlowFactory.CreateNewProfileFlow();
                case FlowType.ResolveConfiguration:
                    return _configurationFlowFactory.CreateResolveConfigurationFlow();
                case FlowType.EyePosition:
                    return _configurationFlowFactory.CreateEyePositionFlow();
                case FlowType.GuestCalibration:
                    return _configurationFlowFactory.CreateCalibrationFlow(Common.Calibration.CalibrationType.GuestCalibration);
                case FlowType.QuickCalibration:
                    return _configurationFlowFactory.CreateCalibrationFlow(Common.Calibration.CalibrationType.QuickCalibration);
                case FlowType.ImprovedCalibration:
                    return _configurationFlowFactory.CreateCalibrationFlow(Common.Calibration.CalibrationType.UsingATrackbox);
                case FlowType.RefineCalibration:
                    return _configurationFlowFactory.CreateCalibrationFlow(Common.Calibration.CalibrationType.Refine);
                default:
                    throw new NotSupportedException("Unrecognized flow type");
            }
        }

        private void CloseOnDispatcher()
        {
            // Dispatcher.Invoke is synchronous, so the calling thread blocks until the Close
            // handlers have run on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                Close.Invoke(this, null);
            }));
        }
    }
}
