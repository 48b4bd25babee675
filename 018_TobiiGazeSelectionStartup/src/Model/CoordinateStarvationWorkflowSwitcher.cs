/*
 * Returns the taskbar to the idle workflow each time the starvation trigger fires. A workflow
 * listed as exempt is left in place, but only once it has been executed since it became current.
 * _workflowExecuted is set by WorkflowExecuted and cleared by every CurrentWorkflowChanged. For
 * example, an exempt workflow that was just selected and not yet run is still reset to idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.GazeSelection.StateMachine;
using Tobii.GazeSelection.Taskbar.Model;

namespace Tobii.GazeSelection.Startup.Model
{
    public class CoordinateStarvationWorkflowSwitcher
    {
        private readonly ITaskbarModel _taskbarModel;
        private readonly List<string> _exceptions;
        private bool _workflowExecuted;

        public CoordinateStarvationWorkflowSwitcher(ITaskbarModel taskbarModel, INotifyWorkflowChanged notifyWorkflowChanged, ITrigger starvationTrigger)
        {
            _taskbarModel = taskbarModel;
            // The idle workflow starts on the list; further names come from
            // ExemptWorkflowFromSwitcher, duplicates included.
            _exceptions = new List<string>() { _taskbarModel.IdleWorkflowName };
            _workflowExecuted = false;
            starvationTrigger.Triggered += TriggeredHandler;
            notifyWorkflowChanged.CurrentWorkflowChanged += CurrentWorkflowChangedHandler;
            notifyWorkflowChanged.WorkflowExecuted += WorkflowExecutedHandler;
        }

        public void ExemptWorkflowFromSwitcher(params string[] workflowName)
        {
            _exceptions.AddRange(workflowName);
        }

        private void TriggeredHandler(object sender, TriggeredEventArgs e)
        {
            if (_taskbarModel.CurrentTask == _taskbarModel.IdleWorkflowName)
            {
                // Already idle, so there is nothing to switch.
                return;
            }

            if (_workflowExecuted && _exceptions.Contains(_taskbarModel.CurrentTask))
            {
                return;
            }

            _taskbarModel.SetCurrentTask(_taskbarModel.IdleWorkflowName);
        }

        private void WorkflowExecutedHandler(object sender, WorkflowExecutedEventArgs e)
        {
            _workflowExecuted = true;
        }

        private void CurrentWorkflowChangedHandler(object sender, CurrentWorkflowChangedEventArgs e)
        {
            _workflowExecuted = false;
        }
    }
}
