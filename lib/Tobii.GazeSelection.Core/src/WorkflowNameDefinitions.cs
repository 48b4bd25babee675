namespace Tobii.GazeSelection.Core
{
    /// <summary>
    /// Names of the workflows the program itself selects.
    /// </summary>
    public static class WorkflowNameDefinitions
    {
        public const string IdleWorkflowName = "IdleWorkflow";
        public const string GazeKeyboardWorkflowName = "GazeKeyboardWorkflow";
        public const string CloseGazeKeyboardWorkflowName = "CloseGazeKeyboardWorkflow";
        public const string ShortcutsWorkflowName = "ShortcutsWorkflow";
        public const string ShortcutsUponFixationWorkflowName = "ShortcutsUponFixationWorkflow";
    }
}
