/*
 * Registers the agent named "StarAgent" with the host under "*" instead of searching for a
 * process.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class StarProcessAgentManager : ProcessAgentManager
    {
        private const string AgentId = "StarAgent";
        
        public StarProcessAgentManager(InitParams initParams)
            : base(initParams, new ProcessSearchParams("StarAgent") { IsStarAgent = true })
        {
        }
    }
}
