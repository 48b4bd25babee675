/*
 * Switches power save by setting context state: running sets the activate path and halting sets
 * the deactivate path, each with a new empty object as payload. The async calls are not awaited,
 * so OnRun and OnHalt return before the state is applied.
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
        
        protected override string FeatureName { get { return "Power save"; } }

        private readonly IContext _context;

        public PowerSaveFeature(IContext context) : base(null)
        {
            _context = context;
        }

        protected override void OnRun()
        {
            _context.SetStateAsync(ActivatePowerSaveStatePath, new object());
        }

        protected override void OnHalt()
        {
            _context.SetStateAsync(DeactivatePowerSaveStatePath, new object());
        }
    }
}
