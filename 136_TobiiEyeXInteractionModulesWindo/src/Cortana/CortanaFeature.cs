/*
 * Attaches a Cortana window agent to the SearchUI process agent while the feature runs, and
 * detaches it when the feature halts. The feature builds the window agent itself from the thread
 * dispatcher pool, screen change detector, window info manager and input emulation provider.
 * Because the feature owns the agent, it also disposes it.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.ScreenChangesDetection;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Core.Win32;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Cortana
{
    internal class CortanaFeature : RunnableBase
    {
        private readonly SearchUiProcessAgentManager _searchUiProcessAgentManager;
        private readonly CortanaWindowAgent _cortanaWindowAgent;

        public CortanaFeature(SearchUiProcessAgentManager searchUiProcessAgentManager, IThreadDispatcherPool threadDispatcherPool, IScreenChangesDetector screenChangesDetector, IWindowInfoManager windowInfoManager, IInputEmulationProvider inputEmulationProvider)
        {
            _cortanaWindowAgent = new CortanaWindowAgent(threadDispatcherPool, screenChangesDetector, windowInfoManager, inputEmulationProvider);
            _searchUiProcessAgentManager = searchUiProcessAgentManager;
        }

        protected override void OnRun()
        {
            // Agent is read from the manager at each run and halt rather than stored, so both the
            // add and the remove go to whatever process agent the manager holds at that moment.
            _searchUiProcessAgentManager.Agent.AddWindowAgent(_cortanaWindowAgent);
        }

        protected override void OnHalt()
        {
            _searchUiProcessAgentManager.Agent.RemoveWindowAgent(_cortanaWindowAgent);
        }

        protected override void DisposeManagedResources()
        {
            if (_cortanaWindowAgent != null)
            {
                _cortanaWindowAgent.Dispose();
            }
            base.DisposeManagedResources();
        }
    }
}
