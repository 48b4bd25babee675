/*
 * Registers the action center agent with the shell experience host process agent while the feature
 * runs, and removes it when the feature halts, so the agent is only queried between OnRun and
 * OnHalt.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation.Configuration;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
    internal class ActionCenterFeature : RunnableBase
    {
        private readonly ShellExperienceHostProcessAgentManager _shellExperienceHostProcessAgentManager;
        private readonly ActionCenterAgent _actionCenterAgent;

        public ActionCenterFeature(ShellExperienceHostProcessAgentManager shellExperienceHostProcessAgentManager, ActionCenterAgent actionCenterAgent)
            : base(null)
        {
            _shellExperienceHostProcessAgentManager = shellExperienceHostProcessAgentManager;
            _actionCenterAgent = actionCenterAgent;
        }

        protected override string FeatureName => "Action center";

        protected override void OnRun()
        {
            // The same agent instance is added here and removed in OnHalt, so the removal matches
            // what was added.
            _shellExperienceHostProcessAgentManager.Agent.AddWindowAgent(_actionCenterAgent);
        }

        protected override void OnHalt()
        {
            _shellExperienceHostProcessAgentManager.Agent.RemoveWindowAgent(_actionCenterAgent);
        }
    }
}
