namespace Tobii.GazeSelection.StateMachine
{
    using System;

    /// <summary>
    /// Tells which workflow is current and when it runs.
    /// </summary>
    public interface INotifyWorkflowChanged
    {
        event EventHandler<CurrentWorkflowChangedEventArgs> CurrentWorkflowChanged;

        event EventHandler<WorkflowExecutedEventArgs> WorkflowExecuted;

        string CurrentWorkflowName { get; }
    }

    public class CurrentWorkflowChangedEventArgs : EventArgs
    {
        public CurrentWorkflowChangedEventArgs(string workflowName)
        {
            WorkflowName = workflowName;
        }

        public string WorkflowName { get; private set; }
    }

    public class WorkflowExecutedEventArgs : EventArgs
    {
        public WorkflowExecutedEventArgs(string workflowName)
        {
            WorkflowName = workflowName;
        }

        public string WorkflowName { get; private set; }
    }

    /// <summary>
    /// Something that happens to the program and that workflows react to.
    /// </summary>
    public interface ITrigger
    {
        event EventHandler<TriggeredEventArgs> Triggered;
    }

    public class TriggeredEventArgs : EventArgs
    {
        public TriggeredEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }
}
