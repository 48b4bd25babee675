/*
 * Turns the wake on gaze mode on while the feature runs and off when it halts, by setting one of
 * two state paths on the interaction context. The public methods can also be called directly to
 * switch the mode at any time.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class WakeOnGazeFeature : RunnableBase
    {
        /// <summary>
        /// Two separate paths act as triggers; the object written to them carries no data.
        /// </summary>
        private const string ActivateWakeOnGazeStatePath = "signal.mode.activateWakeOnGaze";
        private const string DeactivateWakeOnGazeStatePath = "signal.mode.deactivateWakeOnGaze";

        private readonly IContext _context;

        public WakeOnGazeFeature(IContext context)
        {
            _context = context;
        }

        protected override string FeatureName => "Wake on gaze";

        public void DeactivateWakeOnGaze()
        {
            // The returned task is not awaited, so this method returns before the context has
            // applied the state and does not see any failure.
            _context.SetStateAsync(DeactivateWakeOnGazeStatePath, new object());
        }

        public void ActivateWakeOnGaze()
        {
            _context.SetStateAsync(ActivateWakeOnGazeStatePath, new object());
        }

        protected override void OnRun()
        {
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
