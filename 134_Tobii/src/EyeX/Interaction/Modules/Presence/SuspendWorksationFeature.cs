/*
 * Does nothing on run or halt; only its IsRunning flag is used, to gate the power saver's suspend
 * timer.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class SuspendWorksationFeature : RunnableBase
    {
        protected override void OnRun()
        {
        }

        protected override void OnHalt()
        {
        }
    }
}
