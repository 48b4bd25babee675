/*
 * Shows the eye positioning window and reports its outcome through Done, then raises CloseWindow.
 * The constructor sets the view model to profile recalibration with a close strategy tied to a
 * valid eye position, and subscribes to its Activated and Completed events. Run resolves the eye
 * positioning configuration, checks the tracker URL and shows the window through the invoker, with
 * the flow itself as the window's data. The view model is started when it reports Activated. Its
 * completion maps to Success, Cancelled or Failed.
 */
using System;
using Tobii.Configuration.Calibration;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Contract;
using Tobii.Configuration.EyePositioning;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.ConfigurationFlows
{
    /// <summary>
    /// Provides an eye positioning flow and handles events from view model
    /// </summary>
    public class EyePositioningFlow : DisposableBase, IConfigurationFlow
    {
        private readonly IFlowConfigurationResolver _configurationResolver;
        /// <summary>
        /// Set by Run before the window callback is queued; the callback reads its screen bounds.
        /// </summary>
        private EyePositioningFlowConfiguration _configuration;
        private readonly IInvoker _invoker;
        private readonly IWindowPresenter _windowPresenter;

        /// <summary>
        /// Constructions to create an EyePositioningFlow
        /// </summary>
        /// <param name="configurationResolver">Configuration resolver to access configuration from Tracking Core</param>
        /// <param name="invoker">Invoker to run the flow</param>
        /// <param name="eyesPositioningViewModel"> Eye positioning view model</param>
        /// <param name="windowPresenter"> windowPresenter </param>
        public EyePositioningFlow(
            IFlowConfigurationResolver configurationResolver,
            IInvoker invoker,
            EyesPositioningViewModel eyesPositioningViewModel,
            IWindowPresenter windowPresenter)
        {
            _configurationResolver = configurationResolver;
            _invoker = invoker;
            _windowPresenter = windowPresenter;
            EyesPositioningViewModel = eyesPositioningViewModel;

            // Fixed in the constructor for every instance, before any handler is attached.
            EyesPositioningViewModel.CalibrationType = CalibrationType.RecalibrateProfile;
            EyesPositioningViewModel.EyePositioningCloseStrategy = EyePositioningCloseStrategy.ClosedIfValidEyePosition;
            EyesPositioningViewModel.Activated += EyesPositioningViewModelOnActivated;
            EyesPositioningViewModel.Completed += EyesPositioningViewModelOnCompleted;
        }

        public event EventHandler<ConfigurationResultEventArgs> Done;

        public FlowType Type => FlowType.EyePositioning;

        /// <summary>
        /// Raised by HandleCompleted right after Done, including on the early failures in Run
        /// before any window is shown.
        /// </summary>
        public event EventHandler CloseWindow;

        /// <summary>
        /// The window gets the flow itself as its data, so views reach the view model through this
        /// property; it is null after Dispose.
        /// </summary>
        public EyesPositioningViewModel EyesPositioningViewModel { get; private set; }

        public void Run(EyeTrackerUrl eyeTrackerUrl)
        {
            _configuration = _configurationResolver.GetEyePositioningConfiguration();

            if (_configuration == null)
            {
                this.LogError("CalibrationFlow: Failed to start calibration as no valid initial configuration could be accessed from Interaction Engine");
                HandleCompleted(ConfigurationResult.Failed);
                return;
            }

            // A null URL accepts the configured tracker; a different non-null one fails the flow
            // before the window is queued.
            if (eyeTrackerUrl != null)
            {
                if (_configuration.EyeTrackerUrl != eyeTrackerUrl)
                {
                    this.LogError("CalibrationFlow: Eye tracker url does not match the tracker url argument");
                    HandleCompleted(ConfigurationResult.Failed);
                    return;
                }
            }

            // Passes this, not the view model, to ShowWindowDialog; closing the dialog calls
            // Cancel on the view model.
            _invoker.BeginInvoke(() =>
            {
                _windowPresenter.ShowWindowDialog<EyePositioningWindow>(
                    _configuration.ScreenBoundsPixels,
                    this,
                    () => { EyesPositioningViewModel.Cancel(); });
            });
            
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (EyesPositioningViewModel != null)
            {
                EyesPositioningViewModel.Activated -= EyesPositioningViewModelOnActivated;
                EyesPositioningViewModel.Completed -= EyesPositioningViewModelOnCompleted;
                EyesPositioningViewModel.Dispose();
                EyesPositioningViewModel = null;
            }
        }

        /// <summary>
        /// Done subscribers are notified before CloseWindow subscribers.
        /// </summary>
        private void HandleCompleted(ConfigurationResult result)
        {
            RaiseCompleted(result);
            RaiseCloseWindow();
        }

        private void RaiseCloseWindow()
        {
            CloseWindow?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCompleted(ConfigurationResult result)
        {
            Done?.Invoke(this, new ConfigurationResultEventArgs(result));
        }

        /// <summary>
        /// Success gives Success and Aborted gives Cancelled; AllPointsFailed falls through to
        /// default, so it and every other value give Failed, and no value throws here.
        /// </summary>
        private void EyesPositioningViewModelOnCompleted(object sender, CalibrationResult calibrationResult)
        {
            this.LogInfo($"EyePositioningViewModel completed Calibration Result: {calibrationResult.ToString()}");
            
            switch (calibrationResult)
            {
                case CalibrationResult.Success:
                    HandleCompleted(ConfigurationResult.Success);
                    break;

                // Cancel eye positioning and this is still ok.
                case CalibrationResult.Aborted:
                    HandleCompleted(ConfigurationResult.Cancelled);
                    break;

                // In calibration update basically the same as for start of calibration, so this is a weird thing to happen
                case CalibrationResult.AllPointsFailed:

                default:
                    HandleCompleted(ConfigurationResult.Failed);
                    break;
            }
        }

        /// <summary>
        /// The view model is started only once it reports Activated, not in Run.
        /// </summary>
        private void EyesPositioningViewModelOnActivated(object sender, EventArgs e)
        {
            EyesPositioningViewModel.Start();
        }
    }
}
