namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab
{
    /// <summary>
    /// The Alt+Tab switcher's tiles, on the main explorer process agent.
    /// </summary>
    internal class AltTabAgent : TaskSwitchAgent
    {
        public AltTabAgent(AltTabWorker worker) : base("AltTab", worker)
        {
        }
    }
}
