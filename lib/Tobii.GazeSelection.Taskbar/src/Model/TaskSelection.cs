namespace Tobii.GazeSelection.Taskbar.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Tobii.GazeSelection.Common.Settings;
    using ZalreRia.SharedComponents.Utilities;

    public class TimestampedTimerEventArgs : EventArgs
    {
        public TimestampedTimerEventArgs(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// Ticks at its interval on a pool thread, each tick stamped with the time it was raised. Ticks
    /// do not overlap: a tick that comes while the last one is handled is skipped.
    /// </summary>
    public class TimestampedTimer : IDisposable
    {
        private Timer _timer;
        private int _isTicking;

        public event EventHandler<TimestampedTimerEventArgs> Tick;

        public TimeSpan Interval { get; set; }

        public void StartTimer()
        {
            _timer = new Timer(OnTimer, null, Interval, Interval);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void OnTimer(object state)
        {
            if (Interlocked.Exchange(ref _isTicking, 1) == 1)
            {
                return;
            }

            try
            {
                Tick?.Invoke(this, new TimestampedTimerEventArgs(DateTime.UtcNow));
            }
            finally
            {
                Interlocked.Exchange(ref _isTicking, 0);
            }
        }
    }

    /// <summary>
    /// Steadies the gaze on the tasks: the task the gaze is on becomes the filtered task only once
    /// the gaze has stayed on it (or off every task) for the enter/leave timeout, so a glance across
    /// a task or a jitter over its edge changes nothing.
    /// </summary>
    public class EnterLeaveFilterModel : DisposableBase
    {
        private readonly TimestampedTimer _timer;
        private readonly TimeSpan _enterLeaveTimeout;
        private readonly List<TaskModel> _taskModels = new List<TaskModel>();
        private TaskModel _candidate;
        private DateTime _candidateSince;

        public EnterLeaveFilterModel(TimestampedTimer timer, TimeSpan enterLeaveTimeout)
        {
            _timer = timer;
            _enterLeaveTimeout = enterLeaveTimeout;
            _timer.Tick += OnTick;
        }

        /// <summary>
        /// The task the gaze has steadily been on; null when it is on none.
        /// </summary>
        public TaskModel FilteredTask { get; private set; }

        public void RegisterTaskModelListener(TaskModel taskModel)
        {
            lock (_taskModels)
            {
                _taskModels.Add(taskModel);
            }
        }

        public void UnregisterTaskModelListeners()
        {
            lock (_taskModels)
            {
                _taskModels.Clear();
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            _timer.Tick -= OnTick;
        }

        private void OnTick(object sender, TimestampedTimerEventArgs e)
        {
            TaskModel gazed;
            lock (_taskModels)
            {
                gazed = _taskModels.FirstOrDefault(taskModel => taskModel.HasGaze);
            }

            if (gazed != _candidate)
            {
                _candidate = gazed;
                _candidateSince = e.Timestamp;
            }

            if (_candidate != FilteredTask && e.Timestamp - _candidateSince >= _enterLeaveTimeout)
            {
                FilteredTask = _candidate;
            }
        }
    }

    /// <summary>
    /// Selects the task the gaze steadily rests on and, with dwell activation, performs it once the
    /// gaze has rested on it for the interaction dwell time; a task is performed once per
    /// selection. Looking away from every task unselects. Nothing happens while selection is
    /// stopped.
    /// </summary>
    public class TaskSelectionModel : DisposableBase
    {
        private readonly TimestampedTimer _timer;
        private readonly ISettingsStore _settingsStore;
        private readonly EnterLeaveFilterModel _enterLeaveFilterModel;
        private readonly object _lock = new object();
        private bool _isSelecting;
        private TaskModel _selectedTask;
        private DateTime _selectedSince;
        private bool _isPerformed;

        public TaskSelectionModel(TimestampedTimer timer, ISettingsStore settingsStore, EnterLeaveFilterModel enterLeaveFilterModel)
        {
            _timer = timer;
            _settingsStore = settingsStore;
            _enterLeaveFilterModel = enterLeaveFilterModel;
            _timer.Tick += OnTick;
        }

        public event EventHandler<CurrentTaskChangedEventArgs> CurrentTaskChanged;

        public event EventHandler CurrentTaskPerformed;

        public event EventHandler CurrentTaskUnselected;

        public event EventHandler<ShowAdditionalTasksEventArgs> ShowAdditionalTasksTriggered;

        public void StartInternalSelection()
        {
            lock (_lock)
            {
                _isSelecting = true;
            }
        }

        public void StopInternalSelection()
        {
            lock (_lock)
            {
                _isSelecting = false;
            }
        }

        /// <summary>
        /// Forgets the selection, so the task the gaze is on is selected anew.
        /// </summary>
        public void ResetInternalSelection()
        {
            lock (_lock)
            {
                _selectedTask = null;
                _isPerformed = false;
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            _timer.Tick -= OnTick;
            _timer.Dispose();
        }

        private void OnTick(object sender, TimestampedTimerEventArgs e)
        {
            EventHandler<CurrentTaskChangedEventArgs> changed = null;
            EventHandler unselectedOrPerformed = null;
            string taskName = null;
            lock (_lock)
            {
                var task = _enterLeaveFilterModel.FilteredTask;
                if (!_isSelecting)
                {
                    return;
                }

                if (task != _selectedTask)
                {
                    _selectedTask = task;
                    _selectedSince = e.Timestamp;
                    _isPerformed = false;
                    if (task == null)
                    {
                        unselectedOrPerformed = CurrentTaskUnselected;
                    }
                    else
                    {
                        changed = CurrentTaskChanged;
                        taskName = task.TaskName;
                    }
                }
                else if (task != null && !_isPerformed
                         && _settingsStore.GetValueOrDefault(GazeSelectionSettings.ActivationMethod) == ActivationMethod.Dwell
                         && e.Timestamp - _selectedSince >= TimeSpan.FromMilliseconds(_settingsStore.GetValueOrDefault(GazeSelectionSettings.InteractionDwellTime)))
                {
                    _isPerformed = true;
                    unselectedOrPerformed = CurrentTaskPerformed;
                }
            }

            changed?.Invoke(this, new CurrentTaskChangedEventArgs(taskName));
            unselectedOrPerformed?.Invoke(this, EventArgs.Empty);
        }
    }
}
