/*
 * Ties the tray agent's lifetime to this feature's run state. OnRun adds the agent as a window
 * agent to the shell experience host manager's agent, and OnHalt removes it. WindowsCoreModule
 * registers this feature with the feature toggler, which decides when it runs.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TraySystemUtils
{
    internal class TraySystemUtilsFeature : RunnableBase
    {
        private readonly ShellExperienceHostProcessAgentManager _shellExperienceHostProcessAgentManager;

        private readonly TraySystemUtilsAgent _traySystemUtilsAgent;
        
        public TraySystemUtilsFeature(ShellExperienceHostProcessAgentManager shellExperienceHostProcessAgentManager,
                                      TraySystemUtilsAgent traySystemUtilsAgent): base(null)
        {
            _shellExperienceHostProcessAgentManager = shellExperienceHostProcessAgentManager;

            _traySystemUtilsAgent = traySystemUtilsAgent;
        }

        protected override string FeatureName => "Tray system utils";
        
        protected override void OnRun()
        {
            // The manager's Agent is read when the feature starts, not when it is constructed, so
            // it must exist by then.
            _shellExperienceHostProcessAgentManager.Agent.AddWindowAgent(_traySystemUtilsAgent);
        }

        protected override void OnHalt()
        {
            _shellExperienceHostProcessAgentManager.Agent.RemoveWindowAgent(_traySystemUtilsAgent);
        }
    }
}
