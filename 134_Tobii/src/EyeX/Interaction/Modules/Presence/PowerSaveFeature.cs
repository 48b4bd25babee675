/*
 * Switches the context into power-save mode while the feature runs and out of it on halt, by
 * setting one of two signal state paths.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class PowerSaveFeature : RunnableBase
    {
        private const string ActivatePowerSaveStatePath = "signal.mode.activatePowerSave";
        private const string DeactivatePowerSaveStatePath = "signal.mode.deactivatePowerSave";
        private readonly IContext _context;

        public PowerSaveFeature(IContext context)
            : base(null)
        {
            _context = context;
        }

        protected override string FeatureName => "Power save";

        protected override void OnRun()
        {
            // The payload is an empty object and the returned task isn't awaited, so OnRun and
            // OnHalt return before the state change completes.
            _context.SetStateAsync(ActivatePowerSaveStatePath, new object());
        }

        protected override void OnHalt()
        {
            _context.SetStateAsync(DeactivatePowerSaveStatePath, new object());
        }
    }
}
