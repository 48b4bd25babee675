namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist
{
    /// <summary>
    /// The Snap Assist view's tiles, on the main explorer process agent.
    /// </summary>
    internal class SnapAssistAgent : TaskSwitchAgent
    {
        public SnapAssistAgent(SnapAssistWorker worker) : base("SnapAssist", worker)
        {
        }
    }
}
