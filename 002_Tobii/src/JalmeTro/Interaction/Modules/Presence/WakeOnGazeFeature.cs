/*
 * Enables a wake-on-gaze mode while the feature runs and disables it on halt, by setting an
 * activate or deactivate state path on the context with an empty object value. The two public
 * methods let callers switch the mode directly, apart from the run and halt calls.
 */
using Tobii.JalmeTro.Interaction.Core;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
	public class WakeOnGazeFeature : RunnableBase
	{
		private const string ActivateWakeOnGazeStatePath = "signal.mode.activateWakeOnGaze";
		private const string DeactivateWakeOnGazeStatePath = "signal.mode.deactivateWakeOnGaze";
		private readonly IContext _context;

		protected override string FeatureName => "Wake on gaze";

		public WakeOnGazeFeature(IContext context) : base(null)
		{
			_context = context;
		}

		public void DeactivateWakeOnGaze()
		{
			_context.SetStateAsync(DeactivateWakeOnGazeStatePath, new object());
		}

		public void ActivateWakeOnGaze()
		{
			_context.SetStateAsync(ActivateWakeOnGazeStatePath, new object());
		}

		protected override void OnRun()
		{
			// The debug line is logged once the request is issued; the asynchronous state change
			// is not awaited.
			ActivateWakeOnGaze();
			this.LogDebug("Activated Wake On Gaze");
		}

		protected override void OnHalt()
		{
			DeactivateWakeOnGaze();
			this.LogDebug("Deactivated Wake On Gaze");
		}
	}
}
