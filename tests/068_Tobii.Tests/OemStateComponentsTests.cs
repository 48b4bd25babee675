using System.Linq;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    public partial class EngineStartTests
    {
        [Fact]
        public void The_started_engine_registers_the_OEM_power_cycle_observer()
        {
            StartEngine(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build());

            // The state framework registers every state observer the container holds.
            var observed = Composition.Container.ResolveAll<ICompetingStateObserver>().SelectMany(o => o.ObservesPaths);
            Assert.Contains((PropertyPath)"component.tracker.signal.power.cycle", observed);
        }
    }
}
