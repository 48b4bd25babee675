namespace Tobii.GazeSelection.Taskbar.Views.BarWindows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Tobii.GazeSelection.Common.EyeTracking;
    using Tobii.GazeSelection.Common.Feedback;
    using Tobii.GazeSelection.Common.Settings;
    using Tobii.GazeSelection.Taskbar.Model;
    using ZalreRia.SharedComponents.Localization;

    /// <summary>
    /// The taskbar: one button a task. The gaze selects a task (its button is highlighted, with the
    /// activation feedback on it) and the model performs it; a mouse click performs it at once and
    /// rests the gaze selection for a moment. It shows the track status of the eyes and whether an
    /// eye tracker is connected. When hidden it can leave a small button that brings it back.
    /// </summary>
    public partial class DockedTaskbarWindow
    {
        private readonly ITaskbarModel _model;
        private readonly ISettingsStore _settingsStore;
        private readonly IActivationFeedbackProvider _activationFeedbackProvider;
        private readonly Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
        private readonly List<TaskModel> _taskModels = new List<TaskModel>();
        private Window _showWindow;

        public DockedTaskbarWindow(ITaskbarModel model, ICoordinateProvider coordinateProvider, IGazeDataProvider gazeDataProvider,
                                   IEyeTrackingDeviceStatusProvider deviceStatusProvider, ILocalizedResources localizedResources,
                                   ISettingsStore settingsStore, IActivationFeedbackProvider activationFeedbackProvider)
        {
            InitializeComponent();
            _model = model;
            _settingsStore = settingsStore;
            _activationFeedbackProvider = activationFeedbackProvider;
            ShowTheShowWindowOnHide = true;
            Width = settingsStore.GetValueOrDefault(GazeSelectionSettings.TaskbarWidth);

            foreach (var task in model.AvailableTasks)
            {
                var taskModel = new TaskModel(task);
                var button = new Button { Content = localizedResources.GetTranslation("Task." + task) ?? task, Height = Width, Margin = new Thickness(4), Focusable = false };
                button.Click += (sender, args) =>
                {
                    _model.TemporarilyDisableGaze();
                    _model.SetCurrentTask(taskModel.TaskName);
                    _model.RunCurrentTask();
                };
                _buttons[task] = button;
                _taskModels.Add(taskModel);
                TaskPanel.Children.Add(button);
            }

            model.SetTaskModels(_taskModels);
            new TaskGazeTracker(model, coordinateProvider, _taskModels);
            model.CurrentTaskChanged += (sender, args) => Dispatcher.BeginInvoke(new System.Action(() => OnCurrentTaskChanged(args.TaskName)));
            LayoutUpdated += (sender, args) => UpdateTaskBounds();

            gazeDataProvider.GazeDataChanged += (sender, args) =>
            {
                var showTrackStatus = _settingsStore.GetValueOrDefault(GazeSelectionSettings.ShowTrackStatusInTaskbar);
                TrackStatus.Visibility = showTrackStatus ? Visibility.Visible : Visibility.Collapsed;
                LeftEye.Opacity = args.IsLeftEyeValid ? 1 : 0.2;
                RightEye.Opacity = args.IsRightEyeValid ? 1 : 0.2;
            };
            NoEyeTracker.Visibility = deviceStatusProvider.IsEyeTrackerConnected ? Visibility.Collapsed : Visibility.Visible;
            deviceStatusProvider.EyeTrackerConnectedChanged += (sender, args) => Dispatcher.BeginInvoke(new System.Action(
                () => NoEyeTracker.Visibility = args.IsConnected ? Visibility.Collapsed : Visibility.Visible));
        }

        /// <summary>
        /// Whether hiding leaves a button that brings the taskbar back.
        /// </summary>
        public bool ShowTheShowWindowOnHide { get; set; }

        /// <summary>
        /// Covers the tasks (while the program sleeps or ends).
        /// </summary>
        public bool ShowOverlay
        {
            get { return Overlay.Visibility == Visibility.Visible; }
            set { Overlay.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The small window that brings the taskbar back, once made.
        /// </summary>
        public Window ShowWindow
        {
            get { return _showWindow; }
        }

        public void ForceRepaint()
        {
            InvalidateVisual();
            UpdateLayout();
        }

        public override void ShowDockWindow()
        {
            _showWindow?.Hide();
            base.ShowDockWindow();
        }

        public override void HideDockWindow(bool hideAndDisableTasks, bool showOnHoverIfAllowed = true)
        {
            base.HideDockWindow(hideAndDisableTasks, showOnHoverIfAllowed);
            if (ShowTheShowWindowOnHide && showOnHoverIfAllowed)
            {
                GetShowWindow().Show();
            }
        }

        private Window GetShowWindow()
        {
            if (_showWindow == null)
            {
                var button = new Button { Content = "◂▸", Focusable = false };
                button.Click += (sender, args) => ShowDockWindow();
                _showWindow = new Window
                {
                    Title = "GazeSelectionShowTaskbarWindow", Content = button, Width = 32, Height = 32, WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, ShowActivated = false, Topmost = true,
                    Left = DockSide == TaskbarDockSide.Left ? Left : Left + Width - 32, Top = Top
                };
            }

            return _showWindow;
        }

        private void OnCurrentTaskChanged(string taskName)
        {
            var feedback = _activationFeedbackProvider.CurrentFeedback;
            feedback?.Hide();
            foreach (var pair in _buttons)
            {
                pair.Value.Background = pair.Key == taskName ? Brushes.SteelBlue : SystemColors.ControlBrush;
            }

            var taskModel = _taskModels.FirstOrDefault(task => task.TaskName == taskName);
            if (taskModel != null && feedback != null)
            {
                var center = new Point(taskModel.Bounds.Left + taskModel.Bounds.Width / 2, taskModel.Bounds.Top + taskModel.Bounds.Height / 2);
                feedback.Show(center, System.TimeSpan.FromMilliseconds(_settingsStore.GetValueOrDefault(GazeSelectionSettings.InteractionDwellTime)));
            }
        }

        private void UpdateTaskBounds()
        {
            if (!IsVisible)
            {
                return;
            }

            var dpi = VisualTreeHelper.GetDpi(this);
            foreach (var taskModel in _taskModels)
            {
                var button = _buttons[taskModel.TaskName];
                var topLeft = button.PointToScreen(new Point(0, 0));
                taskModel.Bounds = new Rect(topLeft, new Size(button.ActualWidth * dpi.DpiScaleX, button.ActualHeight * dpi.DpiScaleY));
            }
        }
    }
}
