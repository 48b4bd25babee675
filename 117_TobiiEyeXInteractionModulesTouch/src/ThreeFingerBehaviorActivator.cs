/*
 * A touchpad behavior whose IsEnabled is fixed at false, so TouchpadBehaviorController never
 * activates it and releases the touchpad on three-finger down; its run and halt steps complete at
 * once and do nothing.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class ThreeFingerBehaviorActivator : RunnableBase, IBehaviorActivator
    {
        public bool IsEnabled => false;

        protected override string FeatureName { get; } = "Three finger activator";

        protected override Task OnRun() { return Task.CompletedTask; }

        protected override Task OnHalt() { return Task.CompletedTask; }

        public ThreeFingerBehaviorActivator() : base(snoozeHandler: null)
        {
        }
    }
}
