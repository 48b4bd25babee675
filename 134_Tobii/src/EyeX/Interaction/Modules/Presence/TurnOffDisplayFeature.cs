/*
 * Does nothing on run or halt; only its IsRunning flag is used, to gate the power saver's
 * display-off timer.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class TurnOffDisplayFeature : RunnableBase
    {
        protected override void OnRun()
        {
        }

        protected override void OnHalt()
        {
        }
    }
}
