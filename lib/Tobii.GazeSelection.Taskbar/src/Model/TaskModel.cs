namespace Tobii.GazeSelection.Taskbar.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Tobii.GazeSelection.Common.EyeTracking;

    /// <summary>
    /// A task of the taskbar: the workflow it selects and where its button is on the desktop.
    /// </summary>
    public class TaskModel
    {
        private volatile bool _hasGaze;

        public TaskModel(string taskName)
        {
            TaskName = taskName;
        }

        public string TaskName { get; private set; }

        /// <summary>
        /// The button's bounds in desktop pixels; set by the view.
        /// </summary>
        public Rect Bounds { get; set; }

        /// <summary>
        /// The latest gaze coordinate is on the button.
        /// </summary>
        public bool HasGaze
        {
            get { return _hasGaze; }
            set { _hasGaze = value; }
        }
    }

    /// <summary>
    /// Follows the gaze coordinates and tells each task whether the gaze is on it. No task has the
    /// gaze while the taskbar is disabled or its gaze is disabled for a while, or when there is no
    /// gaze.
    /// </summary>
    public class TaskGazeTracker : IDisposable
    {
        private readonly ITaskbarModel _taskbarModel;
        private readonly ICoordinateProvider _coordinateProvider;
        private readonly IList<TaskModel> _taskModels;

        public TaskGazeTracker(ITaskbarModel taskbarModel, ICoordinateProvider coordinateProvider, IEnumerable<TaskModel> taskModels)
        {
            _taskbarModel = taskbarModel;
            _coordinateProvider = coordinateProvider;
            _taskModels = taskModels.ToList();
            _coordinateProvider.CoordinateChanged += OnCoordinateChanged;
        }

        public void Dispose()
        {
            _coordinateProvider.CoordinateChanged -= OnCoordinateChanged;
        }

        private void OnCoordinateChanged(object sender, CoordinateChangedEventArgs e)
        {
            var isGazeUsable = e.HasCoordinate && _taskbarModel.IsEnabled && !_taskbarModel.IsGazeDisabled();
            foreach (var taskModel in _taskModels)
            {
                taskModel.HasGaze = isGazeUsable && taskModel.Bounds.Contains(e.Coordinate);
            }
        }
    }

    public class CurrentTaskChangedEventArgs : EventArgs
    {
        public CurrentTaskChangedEventArgs(string taskName)
        {
            TaskName = taskName;
        }

        public string TaskName { get; private set; }
    }

    public class ShowAdditionalTasksEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The taskbar's view of the kernel: the tasks offered and the one selected.
    /// </summary>
    public interface ITaskbarModel
    {
        event EventHandler<CurrentTaskChangedEventArgs> CurrentTaskChanged;

        string CurrentTask { get; }

        string IdleWorkflowName { get; }

        IEnumerable<string> AvailableTasks { get; }

        bool IsEnabled { get; set; }

        bool SetCurrentTask(string workflowTask);

        void RunCurrentTask();

        void SetTaskModels(IEnumerable<TaskModel> taskModels);

        /// <summary>
        /// Ignores the gaze for a while, e.g. after the user clicked a task with the mouse.
        /// </summary>
        void TemporarilyDisableGaze();

        bool IsGazeDisabled();
    }
}
