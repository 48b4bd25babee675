/*
 * Drives one monitor-mapping session for an eye tracker. It picks which physical monitor to map,
 * hands that choice and the tracker address to the mapping view model, and shows a borderless
 * window over that monitor's bounds. Moving to a neighbouring or duplicated monitor only changes
 * the selected id and restarts the whole session: the view model is stopped, the close-window
 * event is raised, and StartMapping runs again with the stored address and persisted id. A
 * display-settings change restarts the session in the same way. The session ends with Completed
 * when the view model reports a result, when mapping is stopped, or when no monitor can be chosen.
 */
using System;
using System.Globalization;
using System.Linq;
using Tobii.Configuration.Common;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Common.Presentation.Controls;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.MonitorMapping.Views;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using IDisplayDevice = Tobii.Configuration.Common.DisplayUtils.IDisplayDevice;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class MonitorMappingModel : PropertyChangedBase, IMappingModel
    {
        private readonly IInvoker _invoker;
        private readonly IVirtualScreen _virtualScreen;
        private readonly IDisplayUtilsNativeMethods _nativeMethods;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IWindowPresenter _windowPresenter;

        /// <summary>
        /// Holds the monitor currently being mapped. It survives Restart, which is how a move to
        /// another monitor carries over into the next StartMapping.
        /// </summary>
        private string _selectedPhysicalMonitorInstanceId;
        /// <summary>
        /// Holds the monitor id passed to StartMapping from an earlier mapping. It serves as a
        /// fallback choice and decides whether the intro is shown.
        /// </summary>
        private string _persistedPhysicalMonitorInstanceId;

        /// <summary>
        /// Holds the neighbour ids, recomputed on every start. A null id means there is no
        /// neighbour on that side, and the matching move method then only logs a warning.
        /// </summary>
        private string _previousMonitorInstanceId;
        private string _nextMonitorInstanceId;
        private EyeTrackerUrl _eyeTrackerUrl;

        public string SelectedPhysicalMonitorInstanceId => _selectedPhysicalMonitorInstanceId;

        public MonitorMappingModel(
            IVirtualScreen virtualScreen,
            IDisplayUtilsNativeMethods nativeMethods,
            IInvoker invoker,
            IStatisticsRecorder statisticsRecorder,
            MonitorMappingViewModel monitorMappingViewModel,
            IWindowPresenter windowPresenter)
        {
            _invoker = invoker;
            _nativeMethods = nativeMethods;
            _statisticsRecorder = statisticsRecorder;
            _windowPresenter = windowPresenter;
            _virtualScreen = virtualScreen;

            _virtualScreen.DisplaySettingsChanged += VirtualScreenOnDisplaySettingsChanged;

            MonitorMappingViewModel = monitorMappingViewModel;
            MonitorMappingViewModel.Completed += ViewModelOnDone;
        }

        public event EventHandler<GenericEventArgs<MappingResult>> Completed;

        public event EventHandler NotifyCloseWindow;

        public event EventHandler<MessageBoxEventArgs> ShowMessageBox;

        public MonitorMappingViewModel MonitorMappingViewModel { get; private set; }

        /// <summary>
        /// Must run before MoveToPreviousDisplay and MoveToNextDisplay, because it sets the tracker
        /// address and the neighbour ids those methods rely on.
        /// </summary>
        public void StartMapping(EyeTrackerUrl eyeTrackerUrl, string persistedMonitorInstanceId)
        {
            this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Start standard mapping for eye tracker {0}", eyeTrackerUrl));
            _eyeTrackerUrl = eyeTrackerUrl;

            _persistedPhysicalMonitorInstanceId = persistedMonitorInstanceId;

            InitSelectedMonitor();

            // InitSelectedMonitor leaves the id null only when no device or monitor id could be
            // found. In that case no window is shown and the session ends at once with FatalError.
            if (_selectedPhysicalMonitorInstanceId == null)
            {
                this.LogWarning("Monitor mapping model: Can not start mapping as no available monitor found");
                HandleCompleted(MappingResult.FatalError);
                return;
            }

            _statisticsRecorder.Record("display.setup.started");

            InitLeftAndRightMonitors();
            InitMonitorMappingViewModel();

            var displayDeviceBounds = _nativeMethods.GetDisplayDeviceBounds(_selectedPhysicalMonitorInstanceId);
            // The window is placed on the selected monitor's bounds, and StopMapping is handed to
            // the presenter together with this model.
            _windowPresenter.ShowWindowDialog<MonitorMappingWindow>(displayDeviceBounds, this, StopMapping, WindowPresenterType.BorderlessActive);
        }

        /// <summary>
        /// Records a cancel statistic, stops the view model and ends the session as Aborted.
        /// </summary>
        public void StopMapping()
        {
            _statisticsRecorder.Record("display.setup.cancelled");
            HandleCompleted(MappingResult.Aborted);
        }

        public void MoveToPreviousDisplay()
        {
            if (_previousMonitorInstanceId == null)
            {
                this.LogWarning("Monitor mapping view model: Trying to move to previous monitor but it does not exist");
                return;
            }

            _statisticsRecorder.Record("display.setup.movedtoprevious");
            MoveToMonitor(_previousMonitorInstanceId);
        }

        public void MoveToNextDisplay()
        {
            if (_nextMonitorInstanceId == null)
            {
                this.LogWarning("Monitor mapping view model: Trying to move to next monitor but it does not exist");
                return;
            }

            _statisticsRecorder.Record("display.setup.movedtonext");
            MoveToMonitor(_nextMonitorInstanceId);
        }

        public void MoveToDisplay(string monitorInstanceId)
        {
            // A null id, or the id of the monitor already being mapped, is ignored, so picking the
            // current entry does not restart the session.
            if (monitorInstanceId != null && (_selectedPhysicalMonitorInstanceId != monitorInstanceId))
            {
                this.LogInfo("Moved to duplicated screen " + monitorInstanceId);

                _statisticsRecorder.Record("display.setup.movedtoduplicated");
                MoveToMonitor(monitorInstanceId);
            }
        }

        /// <summary>
        /// Only raises NotifyCloseWindow; actually closing the window is left to the subscribers of
        /// that event.
        /// </summary>
        public void Close()
        {
            RaiseCloseWindow();
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _virtualScreen.DisplaySettingsChanged -= VirtualScreenOnDisplaySettingsChanged;

                // The view model is unsubscribed, disposed and set to null, which is why later
                // calls reach it through the null-conditional operator.
                if (MonitorMappingViewModel != null)
                {
                    MonitorMappingViewModel.Completed -= ViewModelOnDone;
                    MonitorMappingViewModel.Dispose();
                    MonitorMappingViewModel = null;
                }
            }
        }

        private void InitMonitorMappingViewModel()
        {
            MonitorMappingViewModel.PhysicalMonitorInstanceId = _selectedPhysicalMonitorInstanceId;

            MonitorMappingViewModel.PersistedMonitorInstanceId = _persistedPhysicalMonitorInstanceId;
            MonitorMappingViewModel.EyeTrackerUrl = _eyeTrackerUrl;
            // The intro is shown only when no monitor id was persisted, that is, when the id is
            // null or an empty string.
            MonitorMappingViewModel.ScreenPlaneSetupViewModel.ShowIntro = string.IsNullOrEmpty(_persistedPhysicalMonitorInstanceId);
        }

        private void RaiseCloseWindow()
        {
            NotifyCloseWindow?.Invoke(this, EventArgs.Empty);
        }

        private void ViewModelOnDone(object sender, GenericEventArgs<MappingResult> genericEventArgs)
        {
            HandleCompleted(genericEventArgs.Argument);
        }

        private void HandleCompleted(MappingResult result)
        {
            MonitorMappingViewModel?.Stop();
            RaiseCompleted(result);
        }

        private void RaiseCompleted(MappingResult result)
        {
            Completed?.Invoke(this, new GenericEventArgs<MappingResult>(result));
        }

        /// <summary>
        /// StartMapping keeps _selectedPhysicalMonitorInstanceId as long as its device still
        /// exists. The new window therefore opens on the newly chosen monitor after a move, or on
        /// the same monitor after a settings change.
        /// </summary>
        private void Restart()
        {
            MonitorMappingViewModel?.Stop();
            Close();
            StartMapping(_eyeTrackerUrl, _persistedPhysicalMonitorInstanceId);
        }

        private void MoveToMonitor(string monitorInstanceId)
        {
            var displayDevice = _virtualScreen.FindDisplayDevice(monitorInstanceId);
            if (displayDevice == null)
            {
                this.LogError("Trying to move to next monitor but it does not exist");
                return;
            }

            if (TrySelectMonitor(displayDevice, monitorInstanceId))
            {
                Restart();
            }
        }

        /// <summary>
        /// Accepts any non-null device and id without checking that the monitor belongs to that
        /// device. On success it stores the id as the current selection.
        /// </summary>
        private bool TrySelectMonitor(IDisplayDevice displayDevice, string monitorInstanceId)
        {
            if (displayDevice == null)
            {
                return false;
            }
            if (monitorInstanceId == null)
            {
                return false;
            }

            this.LogInfo(string.Format(CultureInfo.InvariantCulture,
                "MonitorMappingViewModel: Select display device {0} and monitor {1}",
                displayDevice.DisplayDeviceId, monitorInstanceId));

            _selectedPhysicalMonitorInstanceId = monitorInstanceId;
            return true;
        }

        private string GetMonitorInstanceId(IDisplayDevice displayDevice)
        {
            // MonitorMappingHelper chooses which monitor of the device to use, given the current
            // and persisted ids.
            return MonitorMappingHelper.GetMonitorInstanceId(displayDevice, _selectedPhysicalMonitorInstanceId, _persistedPhysicalMonitorInstanceId);
        }

        private void InitSelectedMonitor()
        {
            // Order of choices: keep the current monitor if its device still exists; otherwise the
            // only device, when exactly one exists; then the persisted monitor; then the primary
            // device; otherwise none.
            if (_selectedPhysicalMonitorInstanceId != null)
            {
                var selectedDisplayDevice = _virtualScreen.FindDisplayDevice(_selectedPhysicalMonitorInstanceId);
                if (selectedDisplayDevice != null)
                {
                    return;
                }
            }

            // With exactly one device, the persisted id is not tried on its own, and a null id
            // from the helper ends the search with no monitor selected.
            var displayDevice = _virtualScreen.AllSystemDisplayDevices.Count() == 1 ?
                _virtualScreen.AllSystemDisplayDevices.First() : null;

            string monitorInstanceId;

            if (displayDevice != null)
            {
                monitorInstanceId = GetMonitorInstanceId(displayDevice);
                if (TrySelectMonitor(displayDevice, monitorInstanceId))
                {
                    return;
                }
                else
                {
                    _selectedPhysicalMonitorInstanceId = null;
                    this.LogWarning("Failed to move to only available monitor");
                    return;
                }
            }

            // Example: with two devices, no current choice and a persisted id whose device is
            // found, that id is selected. If the device is not found, TrySelectMonitor fails and
            // the primary device is tried next.
            if (!string.IsNullOrEmpty(_persistedPhysicalMonitorInstanceId))
            {
                displayDevice = _virtualScreen.FindDisplayDevice(_persistedPhysicalMonitorInstanceId);
                if (TrySelectMonitor(displayDevice, _persistedPhysicalMonitorInstanceId))
                {
                    return;
                }
            }

            displayDevice = _virtualScreen.PrimaryDisplayDevice;
            monitorInstanceId = GetMonitorInstanceId(displayDevice);
            if (TrySelectMonitor(displayDevice, monitorInstanceId))
            {
                return;
            }

            // Reached when the primary device or the helper result is null, and leaves no monitor
            // selected.
            _selectedPhysicalMonitorInstanceId = null;
        }

        private void InitLeftAndRightMonitors()
        {
            var leftDisplayDevice = _virtualScreen.GetPreviousDisplayDevice(_selectedPhysicalMonitorInstanceId);
            var rightDisplayDevice = _virtualScreen.GetNextDisplayDevice(_selectedPhysicalMonitorInstanceId);

            // Neighbours are found relative to the selected monitor, and each neighbour device is
            // reduced to a single monitor id through the same helper.
            _nextMonitorInstanceId = rightDisplayDevice != null ? GetMonitorInstanceId(rightDisplayDevice) : null;
            _previousMonitorInstanceId = leftDisplayDevice != null ? GetMonitorInstanceId(leftDisplayDevice) : null;
        }

        /// <summary>
        /// Restarting rebuilds the monitor choice, the neighbour ids and the window bounds from the
        /// new display layout.
        /// </summary>
        private void VirtualScreenOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // invoke on main thread
            _invoker.BeginInvoke(Restart);
        }

        private void RaiseShowMessageBox(MessageBoxEventArgs messageBoxEventArgs)
        {
            if (ShowMessageBox != null)
            {
                ShowMessageBox(this, messageBoxEventArgs);
            }
            else
            {
                // fall back to custom MessageBox
                MessageBoxPresenter.ShowMessageBox(null, messageBoxEventArgs);
            }
        }
    }
}
