/*
 * Runs one calibration for a given CalibrationType and reports a single ConfigurationResult
 * through Done. Run subscribes to the calibration view model's Completed event, then resolves the
 * configuration, checks it against the requested tracker URL, initializes the view model and shows
 * the calibration window through the invoker. When the view model completes, its result is mapped
 * to Success, Failed or Cancelled. On Success the calibration data is first written to the
 * configured profile through the storage. CalibrationType must be set before Run, as the factory
 * does, because both the configuration lookup and the view model init read it.
 */
using System;
using System.Linq;
using Tobii.Configuration.Calibration;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.Calibration.Views;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Contract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Configuration.ConfigurationFlows
{
    /// <summary>
    /// Provides a calibration flow and handles events from view model
    /// </summary>
    public class CalibrationFlow : DisposableBase, IConfigurationFlow
    {
        private readonly Tobii.Tech.NETCommon.TrackingDevice.API.IInvoker _invoker;
        private readonly IFlowConfigurationResolver _configurationResolver;
        private readonly ICalibrationDataStorage _calibrationDataStorage;
        private readonly CalibrationViewModel _calibrationViewModel;
        private readonly IWindowPresenter _windowPresenter;
        /// <summary>
        /// Set in InitAndStartCalibration; ApplyCalibrationProfile later reads its tracker URL,
        /// profile name and profile list from it.
        /// </summary>
        private CalibrationConfiguration _calibrationFlowConfiguration;

        public CalibrationFlow(Tobii.Tech.NETCommon.TrackingDevice.API.IInvoker invoker, IFlowConfigurationResolver configurationResolver, ICalibrationDataStorage calibrationDataStorage, CalibrationViewModel calibrationViewModel, IWindowPresenter windowPresenter)
        {
            _invoker = invoker;
            _configurationResolver = configurationResolver;
            _calibrationDataStorage = calibrationDataStorage;
            _calibrationViewModel = calibrationViewModel;
            _windowPresenter = windowPresenter;
        }

        public event EventHandler<ConfigurationResultEventArgs> Done;

        /// <summary>
        /// Selects which configuration is resolved; with RecalibrateProfile,
        /// ApplyCalibrationProfile also creates the profile if it is not yet listed.
        /// </summary>
        public CalibrationType CalibrationType { get; set; }

        public FlowType Type => FlowType.Calibration;

        /// <summary>
        /// The handler is attached before startup, so a Completed raised as soon as the window runs
        /// still reaches HandleCalibrationCompleted.
        /// </summary>
        public void Run(EyeTrackerUrl eyeTrackerUrl)
        {
            _calibrationViewModel.Completed += CalibrationViewModelOnCompleted;
            InitAndStartCalibration(eyeTrackerUrl);
        }
        
        /// <summary>
        /// Only unhooks the Completed handler; the view model itself is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            if (_calibrationViewModel != null)
            {
                _calibrationViewModel.Completed -= CalibrationViewModelOnCompleted;
            }
        }

        /// <summary>
        /// A missing configuration, a tracker mismatch or any exception each report Failed through
        /// Done; a successful start raises nothing until the view model completes.
        /// </summary>
        private void InitAndStartCalibration(EyeTrackerUrl eyeTrackerUrl)
        {
            try
            {
                _calibrationFlowConfiguration = _configurationResolver.GetCalibrationConfiguration(CalibrationType);

                if (_calibrationFlowConfiguration == null)
                {
                    this.LogError("CalibrationFlow: Failed to start calibration as no valid initial configuration could be accessed from Interaction Engine");
                    HandleDone(ConfigurationResult.Failed);
                    return;
                }

                // A null URL skips the check and accepts whichever tracker the configuration
                // names; a non-null URL must equal it or the flow fails before any window is
                // shown.
                if (eyeTrackerUrl != null)
                {
                    if (_calibrationFlowConfiguration.EyeTrackerUrl != eyeTrackerUrl)
                    {
                        this.LogError("CalibrationFlow: Eye tracker url does not match the tracker url argument");
                        HandleDone(ConfigurationResult.Failed);
                        return;
                    }
                }

                _calibrationViewModel.Init(_calibrationFlowConfiguration, CalibrationType);

                // Closing the dialog only calls Cancel on the view model; the flow's result still
                // comes from what Completed later reports.
                _invoker.BeginInvoke(() => 
                {
                    _windowPresenter.ShowWindowDialog<CalibrationWindow>(
                        _calibrationFlowConfiguration.ScreenBoundsPixels,
                        _calibrationViewModel,
                        () => { _calibrationViewModel?.Cancel(); });
                });  
            }
            catch (Exception e)
            {
                this.LogError("CalibrationFlow: Failed to start calibration with, ", e);
                HandleDone(ConfigurationResult.Failed);
            }
        }

        private void CalibrationViewModelOnCompleted(object sender, CalibrationResultEventArgs e)
        {
            HandleCalibrationCompleted(e);
        }

        private void HandleDone(ConfigurationResult result)
        {
            Done?.Invoke(this, new ConfigurationResultEventArgs(result));
        }

        /// <summary>
        /// Stores successful calibration data and reports the outcome; each path, including an
        /// exception, ends in a HandleDone call.
        /// </summary>
        private void ApplyCalibrationProfile(CalibrationData calibrationData)
        {
            try
            {
                if (calibrationData?.Calibration == null)
                {
                    this.LogError("No calibration data to store for profile");
                    HandleDone(ConfigurationResult.Failed);
                    return;
                }

                // The && chain short-circuits, so TryCreateNewProfile runs only for
                // RecalibrateProfile when the configured name is missing from Profiles, and a
                // false Result there fails the flow. For other calibration types the data goes
                // straight to the configured profile name.
                if (CalibrationType == CalibrationType.RecalibrateProfile
                    && !_calibrationFlowConfiguration.Profiles.Contains(_calibrationFlowConfiguration.ProfileName)
                    && !_calibrationDataStorage.TryCreateNewProfile(_calibrationFlowConfiguration.ProfileName).Result)
                {
                    this.LogDebug("Failed to set calibration data");
                    HandleDone(ConfigurationResult.Failed);
                    return;
                }

                var result = _calibrationDataStorage.TrySetCalibrationData(
                        _calibrationFlowConfiguration.EyeTrackerUrl,
                        _calibrationFlowConfiguration.ProfileName,
                        calibrationData.NumberOfCalibrationPoints,
                        calibrationData.Calibration);

                if (result.Result)
                {
                    HandleDone(ConfigurationResult.Success);
                }
                else
                {
                    HandleDone(ConfigurationResult.Failed);
                }
            }
            catch (Exception e)
            {
                // An exception from the lookup or the storage calls is logged at debug level and
                // reported as Failed instead of escaping the Completed handler.
                this.LogDebug("Failed to set calibration data. Possible changed tracking device", e);
                HandleDone(ConfigurationResult.Failed);
            }
        }

        /// <summary>
        /// Success continues to storage; AllPointsFailed and CalibrationError give Failed; Aborted
        /// gives Cancelled.
        /// </summary>
        private void HandleCalibrationCompleted(CalibrationResultEventArgs e)
        {
            switch (e.Result)
            {
                case CalibrationResult.Success:
                    ApplyCalibrationProfile(e.CalibrationData);
                    break;

                case CalibrationResult.AllPointsFailed:
                case CalibrationResult.CalibrationError:
                    HandleDone(ConfigurationResult.Failed);
                    break;

                // Completing without a connection counts as a failure, not a cancel.
                case CalibrationResult.ConnectionError:
                    HandleDone(ConfigurationResult.Failed);
                    break;

                case CalibrationResult.Aborted:
                    HandleDone(ConfigurationResult.Cancelled);
                    break;
                
                default:
                    // Any other result value throws from the Completed handler, so Done is not
                    // raised for it.
                    throw new ArgumentOutOfRangeException(e.Result.ToString());
            }
        }
    }
}
