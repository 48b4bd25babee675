/*
 * Drives the monitor-mapping flow through a state machine of Idle, Loading, Mapping,
 * SavingConfiguration, TrackboxVisualization and Error. Start gets a device from the factory, then
 * either loads tracker data or goes straight to mapping. When the screen-plane step completes, the
 * mapping is finalized and saved. When the trackbox step completes, Completed is raised with
 * Success. Each state change publishes the Show* flags the view binds to.
 * PhysicalMonitorInstanceId and EyeTrackerUrl must be set before Start, and Retry returns to the
 * state held before the last transition.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Localization;
using Tobii.Configuration.Common.Presentation.Controls;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.MonitorMapping.MonitorMappingDevice;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class MonitorMappingViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Reports Aborted, Error or Success to the owner; the view model itself does not leave the
        /// state it is in when raising it.
        /// </summary>
        public event EventHandler<GenericEventArgs<MappingResult>> Completed;
        /// <summary>
        /// Asks the view to show a yes/no dialog; the answer is handled by the callback carried in
        /// the event arguments.
        /// </summary>
        public event EventHandler<MessageBoxEventArgs> ShowMessageBox;

        private readonly IMonitorMappingDeviceFactory _monitorMappingDeviceFactory;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private MonitorMappingState _state;
        /// <summary>
        /// Written only by GoToState, so the direct State assignments in Start and Stop do not
        /// change what Retry returns to.
        /// </summary>
        private MonitorMappingState _previousState;
        private MonitorMappingDeviceBase _monitorMappingDevice;
        /// <summary>
        /// Copied from the device after each load and handed back to the factory on the next Start.
        /// </summary>
        private CachedEyeTrackerData _cachedEyeTrackerData;

        public MonitorMappingViewModel()
        {
        } 

        public MonitorMappingViewModel(ScreenPlaneSetupViewModel screenPlaneSetupViewModel,
            TrackboxVisualizationViewModel trackboxVisualizationViewModel,
            IStatisticsRecorder statisticsRecorder,
            IMonitorMappingDeviceFactory monitorMappingDeviceFactory)
        {
            _monitorMappingDeviceFactory = monitorMappingDeviceFactory;

            ScreenPlaneSetupViewModel = screenPlaneSetupViewModel;
            TrackboxVisualizationViewModel = trackboxVisualizationViewModel;

            _statisticsRecorder = statisticsRecorder;

            State = MonitorMappingState.Idle;
        }

        public string PhysicalMonitorInstanceId { get; set; }
        public string PersistedMonitorInstanceId { get; set; }
        public EyeTrackerUrl EyeTrackerUrl { get; set; }

        public bool ShowMapping
        {
            get
            {
                return _state == MonitorMappingState.Mapping;
            }
        }

        public bool ShowWaiting
        {
            // One waiting indicator covers both loading data and saving configuration.
            get { return _state == MonitorMappingState.Loading || _state == MonitorMappingState.SavingConfiguration; }
        }

        public bool ShowError
        {
            get { return _state == MonitorMappingState.Error; }
        }

        public bool ShowTrackbox
        {
            get { return _state == MonitorMappingState.TrackboxVisualization; }
        }

        public string SupportLink
        {
            get { return ""; }
        }

        private MonitorMappingState State
        {
            get { return _state; }
            set
            {
                // Assigning the current value is ignored, so the four Show* flags are re-announced
                // only on a real change.
                if (_state == value) return;
                _state = value;
                NotifyPropertyChanged(() => ShowWaiting);
                NotifyPropertyChanged(() => ShowError);
                NotifyPropertyChanged(() => ShowMapping);
                NotifyPropertyChanged(() => ShowTrackbox);
            }
        }

        public virtual ScreenPlaneSetupViewModel ScreenPlaneSetupViewModel { get; private set; }

        public virtual TrackboxVisualizationViewModel TrackboxVisualizationViewModel { get; private set; }

        public void Stop()
        {
            this.LogInfo("MonitorMappingViewModel: Stop");
            _monitorMappingDevice?.Stop();
            State = MonitorMappingState.Idle;
        }

        public void Start()
        {
            if (PhysicalMonitorInstanceId == null)
            {
                throw (new InvalidOperationException("No defined PhysicalMonitorInstanceId"));
            }

            if (EyeTrackerUrl == null)
            {
                throw (new InvalidOperationException("Need to set EyeTrackerUrl before starting mapping"));
            }

            // Removing before adding leaves exactly one handler however often Start is called.
            ScreenPlaneSetupViewModel.Completed -= OnMappingCompleted;
            ScreenPlaneSetupViewModel.Completed += OnMappingCompleted;

            // Set directly rather than through GoToState, so the following move to Loading or
            // Mapping is never ignored as a same-state transition.
            State = MonitorMappingState.Idle;
            
            // Any device from an earlier Start is disposed before a new one is created.
            _monitorMappingDevice?.Dispose();
            _monitorMappingDevice = _monitorMappingDeviceFactory.Create(ScreenPlaneSetupViewModel, EyeTrackerUrl,
                PhysicalMonitorInstanceId, _cachedEyeTrackerData);

            // A null device ends the flow at once with Aborted and no state change.
            if (_monitorMappingDevice == null)
            {
                this.LogInfo("MonitorMappingViewModel: Exit screen setup for internal camera");
                RaiseCompleted(MappingResult.Aborted);
                return;
            }

            _monitorMappingDevice.Start();

            // Without cached data the Loading state fetches it asynchronously and then starts
            // mapping; otherwise mapping starts right away.
            if (_monitorMappingDevice.CachedEyeTrackerData == null)
            {
                GoToState(MonitorMappingState.Loading);
            }
            else
            {
                StartMapping();
            }
        }

        public void Retry()
        {
            // If the previous state equals the current one, GoToState ignores the call.
            GoToState(_previousState);
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _monitorMappingDevice?.Dispose();
                _monitorMappingDevice = null;
                // The handler is removed before the child is disposed and released.
                if (ScreenPlaneSetupViewModel != null)
                {
                    ScreenPlaneSetupViewModel.Completed -= OnMappingCompleted;
                    ScreenPlaneSetupViewModel.Dispose();
                    ScreenPlaneSetupViewModel = null;
                }
            }
        }

        /// <summary>
        /// Sets the state and runs that state's entry action. Because it is async void, the caller
        /// does not wait for the Loading branch's load to finish.
        /// </summary>
        private async void GoToState(MonitorMappingState state)
        {
            if (State == state)
            {
                this.LogInfo(String.Format(CultureInfo.CurrentCulture,
                    "MonitorMappingViewModel: Ignore GoToState {0} as already in that state", state));
                return;
            }
            _previousState = State;
            State = state;
            switch (State)
            {
                case MonitorMappingState.Loading:
                    // The cached data is copied even when loading fails; on failure the view model
                    // simply stays in Loading.
                    bool success = await _monitorMappingDevice.LoadData();
                    _cachedEyeTrackerData = _monitorMappingDevice.CachedEyeTrackerData;
                    if (!success)
                    {
                        return;
                    }

                    // A successful load that produced no data leads to the Error state.
                    if (_monitorMappingDevice.CachedEyeTrackerData == null)
                    {
                        GoToState(MonitorMappingState.Error);
                        return;
                    }

                    StartMapping();
                    break;
                case MonitorMappingState.Mapping:
                    // On failure, Completed reports Error while the state stays Mapping.
                    if (!_monitorMappingDevice.InitScreenPlaneSetupViewModel())
                    {
                        RaiseCompleted(MappingResult.Error);
                    }
                    break;
                case MonitorMappingState.SavingConfiguration:
                    // The write is synchronous; the check that follows covers the state having
                    // moved on while it ran.
                    bool successConfig = _monitorMappingDevice.WriteDisplaySetupToTracker();
                    if (State != MonitorMappingState.SavingConfiguration) return; //Guard against slow device adapter writing after timeout has occurred.
                    if (successConfig)
                    {
                        GoToState(MonitorMappingState.TrackboxVisualization);
                    }
                    else
                    {
                        this.LogWarning("Monitor mapping view model: Failed to save configuration");
                        GoToState(MonitorMappingState.Error);
                    }
                    break;
                case MonitorMappingState.TrackboxVisualization:
                    // Unsubscribing first keeps repeated entries into this state from attaching
                    // the handler twice; it is removed when it completes.
                    TrackboxVisualizationViewModel.Completed -= TrackboxVisualizationCompleted;
                    TrackboxVisualizationViewModel.Completed += TrackboxVisualizationCompleted;
                    break;
                case MonitorMappingState.Idle:
                    break;
            }

            // Runs after any nested transition. For example, Loading then Mapping logs "Loading to
            // Mapping" from the inner call and again from the outer one.
            this.LogDebug($"Monitor mapping view model: Move from state {_previousState} to {State}");
        }

        private void TrackboxVisualizationCompleted(object sender, EventArgs e)
        {
            // A completion arriving in any other state is logged and ignored.
            if (State != MonitorMappingState.TrackboxVisualization)
            {
                this.LogWarning($"Monitor mapping view model: Received Trackbox Visualization completed when not in this state");
                return;
            }

            // Removed once handled, so a later Apply on the trackbox view cannot report Success
            // twice.
            TrackboxVisualizationViewModel.Completed -= TrackboxVisualizationCompleted;
            RaiseCompleted(MappingResult.Success);
        }

        private void StartMapping()
        {
            // The warning does not block mapping: Mapping is entered even while the dialog is
            // open.
            CheckResolutionAndWarnIfNotNative();
            GoToState(MonitorMappingState.Mapping);
        }

        private void CheckResolutionAndWarnIfNotNative()
        {
            if (_monitorMappingDevice.CheckResolution())
            {
                return;
            }

            this.LogInfo("User is asked to open display settings to fix resolution.");

            var dialog = MessageBoxEventArgsFactory
                .CreateYesNoMessageBoxEventArgs(
                    LanguageResources.StandardMapping_MessageBody_WarningNotRecommendedAspectRatio,
                    LanguageResources.StandardMapping_MessageHeading_WarningNotRecommendedAspectRatio,
                    MessageBoxImage.Warning, r =>
                    {
                        // Yes opens display settings and reports Aborted; No lets mapping carry
                        // on.
                        if (r == MessageBoxResult.Yes)
                        {
                            MonitorMappingHelper.OpenDisplaySettings();
                            RaiseCompleted(MappingResult.Aborted);
                        }

                        // The answer is recorded whichever button was chosen.
                        _statisticsRecorder.Record("display.aspectratio.warning", r == MessageBoxResult.Yes);
                    });

            // With no subscriber no dialog is shown and the callback never runs.
            ShowMessageBox?.Invoke(this, dialog);
        }

        private void OnMappingCompleted(object sender, Experience.Streaming.Domain.CommandInterfaces.CameraSelection.ICamera selectedCamera)
        {
            // Completions outside Mapping are logged and dropped.
            if (State != MonitorMappingState.Mapping)
            {
                this.LogWarning($"Monitor mapping view model: Received Screen Plane setup completed when not in mapping state");
                return;
            }

            // Unsubscribed after the first accepted completion; Start subscribes again.
            ScreenPlaneSetupViewModel.Completed -= OnMappingCompleted;

            // A rejected finalization reports Error; an accepted one moves on to saving.
            if (!_monitorMappingDevice.FinalizeMapping(selectedCamera))
            {
                RaiseCompleted(MappingResult.Error);
            }
            else
            {
                GoToState(MonitorMappingState.SavingConfiguration);
            }
        }

        private void RaiseCompleted(MappingResult result)
        {
            Completed?.Invoke(this, new GenericEventArgs<MappingResult>(result));
        }
    }
}
