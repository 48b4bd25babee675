/*
 * Creates a new calibration profile in two steps: a calibration run, then a naming window, with
 * the outcome reported through Done. The constructor subscribes to both view models. Run resolves
 * the CreateNewProfile configuration, checks the tracker URL, initializes both view models and
 * shows the calibration window through the invoker. A successful calibration is kept in
 * _calibrationData and the naming window opens. When a name is completed, the profile is created
 * and the data stored, and Success is raised about one second later through the invoker. Every
 * HandleDone call first asks the naming view model to clean up.
 */
using System;
using System.Threading.Tasks;
using Tobii.Configuration.Calibration;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.Calibration.Views;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Contract;
using Tobii.Configuration.CreateNewProfile;
using Tobii.Configuration.CreateNewProfile.ViewModels;
using Tobii.Configuration.CreateNewProfile.Views;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.ConfigurationFlows
{
    public class CreateNewProfileFlow : DisposableBase, IConfigurationFlow
    {
        /// <summary>
        /// Both view model fields are writable because Dispose unhooks, disposes and nulls them;
        /// HandleDone's null-conditional call then skips the naming view model.
        /// </summary>
        private NewProfileViewModel _newProfileViewModel;
        private readonly IWindowPresenter _windowPresenter;
        private CalibrationViewModel _calibrationViewModel;
        private readonly IFlowConfigurationResolver _configurationResolver;
        private readonly IInvoker _invoker;
        private readonly ICalibrationDataStorage _calibrationDataStorage;
        /// <summary>
        /// Holds the calibration from the calibration step until a name is given; it stays null
        /// unless calibration succeeded, and OnNewProfileCreated treats null as a failure.
        /// </summary>
        private CalibrationData _calibrationData;
        private CalibrationConfiguration _calibrationFlowConfiguration;
        /// <summary>
        /// Copied from the configuration in Run so the naming window opens on the same screen area
        /// as the calibration window.
        /// </summary>
        private Rectangle _screenBounds;

        public CreateNewProfileFlow(
            IFlowConfigurationResolver configurationResolver,
            IInvoker invoker,
            ICalibrationDataStorage calibrationDataStorage,
            CalibrationViewModel calibrationViewModel,
            NewProfileViewModel newProfileViewModel,
            IWindowPresenter windowPresenter)
        {
            _configurationResolver = configurationResolver;
            _invoker = invoker;
            _calibrationDataStorage = calibrationDataStorage;
            _calibrationViewModel = calibrationViewModel;
            _newProfileViewModel = newProfileViewModel;
            _windowPresenter = windowPresenter;

            // Handlers are attached in the constructor, not in Run, so they are live as soon as
            // the flow is resolved and stay attached until Dispose.
            _newProfileViewModel.Canceled += OnNewProfileCanceled;
            _newProfileViewModel.Completed += OnNewProfileCreated;
            _calibrationViewModel.Completed += CalibrationViewModelOnCompleted;
        }

        /// <summary>
        /// Unhooks and disposes both view models only when managed resources are disposed; nulling
        /// the fields makes a second Dispose skip them.
        /// </summary>
        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                if (_newProfileViewModel != null)
                {
                    _newProfileViewModel.Canceled -= OnNewProfileCanceled;
                    _newProfileViewModel.Completed -= OnNewProfileCreated;
                    _newProfileViewModel.Dispose();
                    _newProfileViewModel = null;
                }

                if (_calibrationViewModel != null)
                {
                    _calibrationViewModel.Completed -= CalibrationViewModelOnCompleted;
                    _calibrationViewModel.Dispose();
                    _calibrationViewModel = null;
                }
            }
        }

        public event EventHandler<ConfigurationResultEventArgs> Done;

        public FlowType Type => FlowType.CreateNewProfile;

        public void Run(EyeTrackerUrl eyeTrackerUrl)
        {
            try
            {
                // The calibration type is fixed to CreateNewProfile for both the configuration
                // lookup and the calibration view model.
                _calibrationFlowConfiguration = _configurationResolver.GetCalibrationConfiguration(CalibrationType.CreateNewProfile);

                if (_calibrationFlowConfiguration == null)
                {
                    this.LogError("CalibrationFlow: Failed to start calibration as no valid initial configuration could be accessed from Interaction Engine");
                    HandleDone(ConfigurationResult.Failed);
                    return;
                }

                // A null URL accepts the configured tracker; a different non-null one fails the
                // flow before any window opens.
                if (eyeTrackerUrl != null)
                {
                    if (_calibrationFlowConfiguration.EyeTrackerUrl != eyeTrackerUrl)
                    {
                        this.LogError("CalibrationFlow: Eye tracker url does not match the tracker url argument");
                        HandleDone(ConfigurationResult.Failed);
                        return;
                    }
                }

                _calibrationViewModel.Init(_calibrationFlowConfiguration, CalibrationType.CreateNewProfile);
                _newProfileViewModel.Init(_calibrationFlowConfiguration);
                _screenBounds = _calibrationFlowConfiguration.ScreenBoundsPixels;
                _invoker.BeginInvoke(() =>
                {
                    _windowPresenter.ShowWindowDialog<CalibrationWindow>(
                        _screenBounds,
                        _calibrationViewModel,
                        () => { _calibrationViewModel?.Cancel(); });
                });

            }
            catch (Exception e)
            {
                this.LogError("Create new profile flow: Failed to create new profile: ", e);
                HandleDone(ConfigurationResult.Failed);
            }
        }

        /// <summary>
        /// The entered name passes through CreateProfileName before use. Missing calibration data,
        /// a false profile creation or a false data write each report Failed and stop.
        /// </summary>
        private void OnNewProfileCreated(object sender, EventArgs eventArgs)
        {
            var profileName =
                CalibrationProfileConfigurationUtils.CreateProfileName(_newProfileViewModel.Name);

            if (_calibrationData == null || _calibrationData.Calibration == null)
            {
                this.LogError($"No calibration data to store for profile {profileName}");
                HandleDone(ConfigurationResult.Failed);
                return;
            }

            // The profile is created first and the data written under that name second; a false
            // Result at either step ends the flow as Failed.
            if (!_calibrationDataStorage.TryCreateNewProfile(profileName).Result)
            {
                this.LogDebug($"Failed to set calibration data");
                HandleDone(ConfigurationResult.Failed);
                return;
            }

            if (!_calibrationDataStorage.TrySetCalibrationData(
                _calibrationFlowConfiguration.EyeTrackerUrl,
                profileName,
                _calibrationData.NumberOfCalibrationPoints,
                _calibrationData.Calibration).Result)
            {
                this.LogDebug($"Failed to set calibration data");
                HandleDone(ConfigurationResult.Failed);
                return;
            }

            
            // Success is not raised directly: a continuation on a 1000 ms Task.Delay calls
            // HandleDone through _invoker.Invoke, so Done fires about a second after the data is
            // stored.
            Task.Delay(TimeSpan.FromMilliseconds(1000)).ContinueWith(_ =>
            {
                _invoker.Invoke(() =>
                {
                    HandleDone(ConfigurationResult.Success);
                });
            });
        }

        private void OnNewProfileCanceled(object sender, EventArgs eventArgs)
        {
            HandleDone(ConfigurationResult.Cancelled);
        }

        /// <summary>
        /// On Success the data is kept and the naming window is shown instead of finishing, so Done
        /// is raised later by the naming step. AllPointsFailed, CalibrationError and
        /// ConnectionError give Failed, Aborted gives Cancelled, and any other value throws.
        /// </summary>
        private void CalibrationViewModelOnCompleted(object sender, CalibrationResultEventArgs calibrationResultEventArgs)
        {
            switch (calibrationResultEventArgs.Result)
            {
                case CalibrationResult.Success:
                    _calibrationData = calibrationResultEventArgs.CalibrationData;
                    _invoker.BeginInvoke(() =>
                        {
                            _windowPresenter.ShowWindowDialog<CreateNewProfileWindow>(
                                _screenBounds,
                                _newProfileViewModel,
                                () => { _newProfileViewModel.Cancel(); });
                        });
                    break;

                case CalibrationResult.AllPointsFailed:
                case CalibrationResult.CalibrationError:
                    HandleDone(ConfigurationResult.Failed);
                    break;

                case CalibrationResult.ConnectionError:
                    HandleDone(ConfigurationResult.Failed);
                    break;

                case CalibrationResult.Aborted:
                    HandleDone(ConfigurationResult.Cancelled);
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(calibrationResultEventArgs.Result.ToString());
            }
        }

        /// <summary>
        /// CleanupAfterCompletion runs before Done, so subscribers see the naming view model
        /// already cleaned up.
        /// </summary>
        private void HandleDone(ConfigurationResult result)
        {
            _newProfileViewModel?.CleanupAfterCompletion();
            Done?.Invoke(this, new ConfigurationResultEventArgs(result));            
        }
    }
}
