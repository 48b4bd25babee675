/*
 * A feature with no behaviour of its own: running and halting it only write two log lines each.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class WakeOnApproachFeature : RunnableBase
    {
        protected override string FeatureName => "Wake on approach";

        /// <summary>
        /// Nothing is subscribed or started here, so OnHalt has nothing to undo.
        /// </summary>
        protected override void OnRun()
        {
            this.LogInfo("Wake On Approach feature OnRun");

            this.LogInfo("Activated Wake On Approach");
        }

        protected override void OnHalt()
        {
            this.LogInfo("Wake On Approach feature OnHalt");

            this.LogInfo("Deactivated Wake On Approach");
        }
    }
}
