/*
 * Backs the gaze taskbar by linking a TaskSelectionModel and an EnterLeaveFilterModel, which share
 * one 10 ms timer, to the workflow kernel. Selection events ask the kernel to change or execute a
 * workflow. CurrentTask is updated only when the kernel reports a workflow change, and that report
 * also blocks or unblocks eye-tracking interaction. Gaze can be paused after a click and is
 * resumed lazily by IsGazeDisabled once the configured delay has passed. The timer is started last
 * in the constructor, after every handler is attached.
 */
using System;
using System.Collections.Generic;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.Common.Settings;
using Tobii.GazeSelection.Core;
using Tobii.GazeSelection.Taskbar.Model;
using Tobii.GazeSelection.StateMachine;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeSelection.Startup.Model
{
    class TaskbarModel : DisposableBase, ITaskbarModel
    {
        private readonly IKernel _kernel;
        private readonly List<TaskModel> _taskModels;
        private readonly ISettingsStore _settingsStore;
        private readonly IList<string> _nonBlockingTasks;
        private readonly TaskSelectionModel _taskSelectionModel;
        private readonly EnterLeaveFilterModel _enterLeaveFilterModel;
        private readonly IEyeTrackingEngineClient _eyeTrackingEngineClient;
        private bool _gazeDisabled;

        private string _currentTask;
        private DateTime _gazeDisabledTimestamp;

        public TaskbarModel(
            IKernel kernel,
            IEyeTrackingEngineClient eyeTrackingEngineClient,
            ISettingsStore settingsStore)
        {
            _kernel = kernel;
            _eyeTrackingEngineClient = eyeTrackingEngineClient;
            _taskModels = new List<TaskModel>();
            _settingsStore = settingsStore;

            // The idle workflow and both shortcut workflows leave eye-tracking interaction
            // unblocked; any other current workflow blocks it, see CurrentWorkflowChangedHandler.
            _nonBlockingTasks = new List<string>
            {
                IdleWorkflowName,
                WorkflowNameDefinitions.ShortcutsWorkflowName,
                WorkflowNameDefinitions.ShortcutsUponFixationWorkflowName
            };

            // One timer drives both the enter/leave filter and the selection model, so they see
            // the same ticks.
            var timer = new TimestampedTimer {Interval = TimeSpan.FromMilliseconds(10)};

            // The setting is read once here, in milliseconds; a later change needs a new instance.
            var enterLeaveTimeout = TimeSpan.FromMilliseconds(settingsStore.GetValueOrDefault<int>(GazeSelectionSettings.TaskEnterLeaveTimeout));
            _enterLeaveFilterModel = new EnterLeaveFilterModel(timer, enterLeaveTimeout);

            _taskSelectionModel = new TaskSelectionModel(timer, settingsStore, _enterLeaveFilterModel);
            _taskSelectionModel.CurrentTaskChanged += (sender, args) =>
               {
                   SetCurrentTask(args.TaskName);

                   // CurrentTask is set from the kernel's notification, not from args, so this
                   // reset runs only if the kernel has already reported the switch to idle.
                   if (CurrentTask == IdleWorkflowName) _taskSelectionModel.ResetInternalSelection();
               };
            _taskSelectionModel.CurrentTaskPerformed += (sender, args) =>
                                                           {
                                                               RunCurrentTask();
                                                           };
            _taskSelectionModel.CurrentTaskUnselected += (sender, args) =>
                                                           {
                                                               // Losing the selection hands control back to the
                                                               // kernel's default workflow rather than setting idle
                                                               // directly.
                                                               kernel.SetDefaultWorkflow();
                                                           };
            _taskSelectionModel.ShowAdditionalTasksTriggered += (sender, args) => RaiseShowAdditionalTasks(args);

            kernel.WorkflowChangeNotifier.CurrentWorkflowChanged += CurrentWorkflowChangedHandler;

            timer.StartTimer();
        }

        public event EventHandler<CurrentTaskChangedEventArgs> CurrentTaskChanged;

        public event EventHandler<ShowAdditionalTasksEventArgs> ShowAdditionalTasksTriggered;

        public string CurrentTask
        {
            get
            {
                return _currentTask;
            }
            // Raises CurrentTaskChanged only when the name actually differs, so repeated reports
            // of the same workflow stay silent.
            private set
            {
                if (_currentTask != value)
                {
                    _currentTask = value;
                    OnCurrentTaskChanged(new CurrentTaskChangedEventArgs(_currentTask));
                }
            }
        }

        public IEnumerable<string> AvailableTasks
        {
            get
            {
                return _kernel.AvailableWorkflows;
            }
        }

        public string IdleWorkflowName
        {
            get
            {
                return _kernel.IdleWorkflowName;
            }
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Only requests the switch from the kernel and returns its result; CurrentTask changes
        /// only when the kernel raises CurrentWorkflowChanged.
        /// </summary>
        public bool SetCurrentTask(string workflowTask)
        {
            return _kernel.TrySetWorkflow(workflowTask);
        }

        public void RunCurrentTask()
        {
            _kernel.ExecuteWorkflow();
        }

        public void SetTaskModels(IEnumerable<TaskModel> taskModels)
        {
            // Listeners for the previous models are dropped first, so an empty sequence leaves no
            // task model registered.
            _enterLeaveFilterModel.UnregisterTaskModelListeners();

            _taskModels.Clear();
            foreach (var taskModel in taskModels)
            {
                _enterLeaveFilterModel.RegisterTaskModelListener(taskModel);
                _taskModels.Add(taskModel);
            }
        }

        /// <summary>
        /// Stops selection so no task stays hovered, and records when gaze was paused;
        /// IsGazeDisabled later resumes it.
        /// </summary>
        public void TemporarilyDisableGaze()
        {
            // remove all hovers
            StopTaskSelection();

            // set timestamp
            _gazeDisabledTimestamp = _kernel.DateTimeProvider.CurrentTime;
            _gazeDisabled = true;
        }

        /// <summary>
        /// Re-enables gaze lazily when queried. With the setting at 500 ms and gaze paused at t =
        /// 0, a call at 300 ms returns true. A call at 600 ms clears the flag, restarts selection
        /// and returns false. At exactly 500 ms it still returns true, because the test is strictly
        /// greater.
        /// </summary>
        public bool IsGazeDisabled()
        {
            if (!_gazeDisabled)
            {
                return false;
            }

            var now = _kernel.DateTimeProvider.CurrentTime;

            var millisecondsToDisableTaskbarOnClick = TimeSpan.FromMilliseconds(_settingsStore.GetValueOrDefault<int>(GazeSelectionSettings.MillisecondsToDisableTaskbarOnClick));
            if (now - _gazeDisabledTimestamp > millisecondsToDisableTaskbarOnClick)
            {
                _gazeDisabled = false;
                StartTaskSelection();
                return false;
            }
            return true;
        }

        public void StartTaskSelection()
        {
            _taskSelectionModel.StartInternalSelection();
        }

        public void StopTaskSelection()
        {
            _taskSelectionModel.StopInternalSelection();
        }

        public void ForceResetSelection()
        {
            _taskSelectionModel.ResetInternalSelection();
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _enterLeaveFilterModel.Dispose();
                _taskSelectionModel.Dispose();
            }
        }

        private void OnCurrentTaskChanged(CurrentTaskChangedEventArgs e)
        {
            var handler = CurrentTaskChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaiseShowAdditionalTasks(ShowAdditionalTasksEventArgs args)
        {
            var handler = ShowAdditionalTasksTriggered;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Ignores repeats of the current name, so interaction blocking changes only on a real
        /// switch.
        /// </summary>
        private void CurrentWorkflowChangedHandler(object sender, CurrentWorkflowChangedEventArgs e)
        {
            if (CurrentTask == e.WorkflowName)
            {
                return;
            }

            CurrentTask = e.WorkflowName;

            if (_nonBlockingTasks.Contains(CurrentTask))
            {
                _eyeTrackingEngineClient.UnblockInteraction();
            }
            else
            {
                _eyeTrackingEngineClient.BlockInteraction();
            }
        }
    }
}
