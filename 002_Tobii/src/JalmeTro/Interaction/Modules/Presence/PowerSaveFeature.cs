/*
 * Turns a power-save mode on while the feature runs and off when it halts, by setting one of two
 * state paths on the context. The value sent with each path is an empty object, so the path alone
 * carries the request.
 */
using Tobii.JalmeTro.Interaction.Core;
using Tobii.JalmeTro.Interaction.Core.ExperienceAppCommunication.Notifications;
using Tobii.JalmeTro.Interaction.Modules.Presence.UserState;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
	public class PowerSaveFeature : RunnableBase
	{
		private const string ActivatePowerSaveStatePath = "signal.mode.activatePowerSave";
		private const string DeactivatePowerSaveStatePath = "signal.mode.deactivatePowerSave";
		private readonly IContext _context;

		protected override string FeatureName => "Power save";

		public PowerSaveFeature(IContext context) : base(null)
		{
			_context = context;
		}

		protected override void OnRun()
		{
			// The result of the asynchronous call is discarded, so OnRun returns without waiting
			// for the state change to be applied.
			_context.SetStateAsync(ActivatePowerSaveStatePath, new object());
		}

		protected override void OnHalt()
		{
			_context.SetStateAsync(DeactivatePowerSaveStatePath, new object());
		}
	}
}
