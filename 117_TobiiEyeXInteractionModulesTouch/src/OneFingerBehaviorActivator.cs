/*
 * A touchpad behavior that is always enabled, since IsEnabled is set true once in the constructor
 * and has no setter; its run and halt steps complete at once and do nothing.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class OneFingerBehaviorActivator : RunnableBase, IBehaviorActivator
    {
        public OneFingerBehaviorActivator() : base(snoozeHandler: null)
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; }

        protected override string FeatureName { get; } = "One finger activator";

        protected override Task OnRun() { return Task.CompletedTask; }

        protected override Task OnHalt() { return Task.CompletedTask; }
    }
}
