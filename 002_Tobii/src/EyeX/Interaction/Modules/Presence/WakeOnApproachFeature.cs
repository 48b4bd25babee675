/*
 * Provides a runnable feature whose run and halt steps only write log messages. It starts no work
 * and holds no state.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class WakeOnApproachFeature : RunnableBase
    {
        public WakeOnApproachFeature()
            : base(snoozeHandler: null)
        {
        }

        protected override string FeatureName
        {
            get { return "Wake on approach"; }
        }

        protected override Task OnRun()
        {
            // Activation performs no work, so an already completed task is returned.
            this.LogInfo("Wake On Approach feature OnRun");

            this.LogInfo("Activated Wake On Approach");

            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            this.LogInfo("Wake On Approach feature OnHalt");

            this.LogInfo("Deactivated Wake On Approach");

            return Task.CompletedTask;
        }
    }
}
