/*
 * Registers a process agent for the process named "ShellExperienceHost", with no window or
 * start-argument filter.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class ShellExperienceHostProcessAgentManager : ProcessAgentManager
    {
        public ShellExperienceHostProcessAgentManager(InitParams initParams)
            : base(initParams, new ProcessSearchParams("ShellExperienceHost"))
        {
        }
    }
}
