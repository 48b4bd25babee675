/*
 * Registers the title bar buttons agent with the star process agent manager's agent while the
 * feature runs, and removes it on halt. The agent, and its link to the worker, is created once in
 * the constructor and reused across runs.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TitleBarButtons
{
    using Common;
    using Core;
    using Core.Snooze;

    internal class TitleBarButtonsFeature : RunnableBase
    {
        private readonly StarProcessAgentManager _starProcessAgentManager;
        private readonly TitleBarButtonsAgent _agent;

        public TitleBarButtonsFeature(StarProcessAgentManager starProcessAgentManager, TitleBarButtonsWorker worker, ITouchpadManager touchpadManager) : base(null)
        {
            _starProcessAgentManager = starProcessAgentManager;
            _agent = new TitleBarButtonsAgent(worker, touchpadManager);
        }

        protected override string FeatureName => "Title bar buttons";

        protected override void OnRun()
        {
            _starProcessAgentManager.Agent.AddWindowAgent(_agent);
        }

        protected override void OnHalt()
        {
            _starProcessAgentManager.Agent.RemoveWindowAgent(_agent);
        }
    }
}
