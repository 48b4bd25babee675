using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist
{
    /// <summary>
    /// Runs the Snap Assist gaze worker and attaches its window agent to the main explorer process.
    /// </summary>
    internal class SnapAssistFeature : RunnableBase
    {
        private readonly MainExplorerProcessAgentManager _mainExplorerProcessAgentManager;
        private readonly SnapAssistAgent _snapAssistAgent;
        private readonly SnapAssistWorker _snapAssistWorker;

        public SnapAssistFeature(MainExplorerProcessAgentManager mainExplorerProcessAgentManager, SnapAssistAgent snapAssistAgent, SnapAssistWorker snapAssistWorker)
            : base(null)
        {
            _mainExplorerProcessAgentManager = mainExplorerProcessAgentManager;
            _snapAssistAgent = snapAssistAgent;
            _snapAssistWorker = snapAssistWorker;
        }

        protected override string FeatureName => "Snap assist feature";

        protected override async Task OnRun()
        {
            await _snapAssistWorker.Run();
            _mainExplorerProcessAgentManager.Agent.AddWindowAgent(_snapAssistAgent);
        }

        protected override async Task OnHalt()
        {
            await _snapAssistWorker.Halt();
            _mainExplorerProcessAgentManager.Agent.RemoveWindowAgent(_snapAssistAgent);
        }
    }
}
