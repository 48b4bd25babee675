using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop
{
    /// <summary>
    /// Attaches the desktop icons' agent to the main explorer process agent while running.
    /// </summary>
    internal class DesktopFeature : RunnableBase
    {
        private readonly MainExplorerProcessAgentManager _mainExplorerProcessAgentManager;
        private readonly DesktopAgent _agent;

        public DesktopFeature(MainExplorerProcessAgentManager mainExplorerProcessAgentManager, DesktopWorker worker) : base(null)
        {
            _mainExplorerProcessAgentManager = mainExplorerProcessAgentManager;
            _agent = new DesktopAgent(worker);
        }

        protected override string FeatureName => "Desktop";

        protected override Task OnRun()
        {
            _mainExplorerProcessAgentManager.Agent.AddWindowAgent(_agent);
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _mainExplorerProcessAgentManager.Agent.RemoveWindowAgent(_agent);
            return Task.CompletedTask;
        }
    }
}
