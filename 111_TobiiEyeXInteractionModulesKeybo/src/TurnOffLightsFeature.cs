/*
 * A feature registered as "Turn Off Lights" whose run and halt steps finish at once without doing
 * any work.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class TurnOffLightsFeature : RunnableBase
    {
        protected override string FeatureName => "Turn Off Lights";

        protected override Task OnRun() => Task.CompletedTask;

        protected override Task OnHalt() => Task.CompletedTask;
    }
}
