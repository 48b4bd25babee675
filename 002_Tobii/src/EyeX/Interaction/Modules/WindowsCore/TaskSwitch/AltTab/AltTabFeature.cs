/*
 * Starts and stops the Alt+Tab task-switch behaviour as one unit. On run it starts the worker and
 * then registers the Alt+Tab agent with the main Explorer process agent. On halt it stops the
 * worker and then unregisters the agent.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab
{
    internal class AltTabFeature : RunnableBase
	{
		private readonly MainExplorerProcessAgentManager _mainExplorerProcessAgentManager;
		private readonly AltTabAgent _altTabAgent;
	    private readonly AltTabWorker _altTabWorker;

		public AltTabFeature(MainExplorerProcessAgentManager mainExplorerProcessAgentManager, AltTabAgent altTabAgent, AltTabWorker altTabWorker)
			: base(null)
        {
	        _mainExplorerProcessAgentManager = mainExplorerProcessAgentManager;
	        _altTabAgent = altTabAgent;
	        _altTabWorker = altTabWorker;
        }

		protected override string FeatureName => "Alt tab feature";

		/// <summary>
		/// The worker's run is awaited first, so the agent is added only after it has completed. A
		/// failing run therefore leaves the agent unregistered.
		/// </summary>
		protected override async Task OnRun()
		{
			await _altTabWorker.Run();
			_mainExplorerProcessAgentManager.Agent.AddWindowAgent(_altTabAgent);
		}

		protected override async Task OnHalt()
		{
			await _altTabWorker.Halt();
			_mainExplorerProcessAgentManager.Agent.RemoveWindowAgent(_altTabAgent);
		}
	}
}
