/*
 * Registers a StartMenuAgent with the ShellExperienceHost process agent while the feature runs.
 * The agent is built from the supplied worker, close timeout, User32 wrapper and localized
 * strings.
 */
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Localization;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.StartMenu
{
    internal class StartMenuFeature : RunnableBase
    {
        private readonly ShellExperienceHostProcessAgentManager _shellExperienceHostProcessAgentManager;
        private readonly StartMenuAgent _startMenuAgent;

        public StartMenuFeature(ShellExperienceHostProcessAgentManager shellExperienceHostProcessAgentManager, StartMenuWorker startMenuWorker, IThrottledInvoker windowCloseTimeout, User32Facade user32, WindowsLocalizedStrings windowsLocalizedStrings)
        {
            _shellExperienceHostProcessAgentManager = shellExperienceHostProcessAgentManager;
            _startMenuAgent = new StartMenuAgent(startMenuWorker, windowCloseTimeout, user32, windowsLocalizedStrings);
        }

        protected override void OnRun()
        {
            _shellExperienceHostProcessAgentManager.Agent.AddWindowAgent(_startMenuAgent);
        }

        protected override void OnHalt()
        {
            _shellExperienceHostProcessAgentManager.Agent.RemoveWindowAgent(_startMenuAgent);
            // Besides detaching the agent, the worker is stopped, which clears any highlight and
            // queues removal of its UI Automation handlers.
            _startMenuAgent.StopWorker();
        }
    }
}
