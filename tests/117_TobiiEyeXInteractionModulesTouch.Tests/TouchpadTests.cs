using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Tests
{
    /// <summary>
    /// The touchpad events the device reports its finger packets to. (The device reads packets on a dispatcher
    /// thread of its own, which Mono's dispatcher cannot run: Dispatcher.InvokeAsync is not implemented; the pinch
    /// behavior posts through User32Facade, which names a WPF Window that Mono lacks.)
    /// </summary>
    public class TouchpadTests
    {
        private const int Touch = 0x00000400 | 0x00002000;
        private const int Tap = 0x00010000;
        private const int TwoFingerTap = 0x40000000;
        private const int Motion = 0x00400000;

        [Fact]
        public void ATapIsReportedWhenTheFingerLiftsAndATwoFingerTapOnlyAsSuch()
        {
            var events = new TouchpadEvents();
            var taps = new List<string>();
            events.Tapped += (s, e) => taps.Add("tap");
            events.TwoFingerTapped += (s, e) => taps.Add("two");

            events.UpdateFingerAndButton(new SynapticsFingerState(Touch | Tap), new SynapticsButtonState(0));
            Assert.Empty(taps);
            events.UpdateFingerAndButton(new SynapticsFingerState(0), new SynapticsButtonState(0));
            Assert.Equal(new[] { "tap" }, taps);

            events.UpdateFingerAndButton(new SynapticsFingerState(Touch | Tap | TwoFingerTap), new SynapticsButtonState(0));
            events.UpdateFingerAndButton(new SynapticsFingerState(0), new SynapticsButtonState(0));
            Assert.Equal(new[] { "tap", "two" }, taps);
        }

        [Fact]
        public void AFingerRestingOnThePadForSecondsIsNotTakenForAMove()
        {
            var container = new WindsorContainer();
            container.Register(Component.For<ITimestamper>().ImplementedBy<Timestamper>());
            container.Install(new TouchpadInstaller());
            TouchPadStateBase state = container.Resolve<ITouchPadStateFactory>().Create<OneFingerDownState>();

            // The finger creeps 0.0005 of the pad every 10 ms (0.05 a second, below the moving
            // rate) and the driver marks each packet with motion, so no hold is reported either.
            var position = new TimestampedVector2(new Vector2(0.5, 0.5), 0);
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 5000 && state is OneFingerDownState)
            {
                var previous = position;
                position = new TimestampedVector2(new Vector2(previous.Vector2.X + 0.0005, 0.5), clock.ElapsedMilliseconds);
                state = state.Update(new FingerGroup(new FingerData(position, previous, 0, Touch | Motion, 0), 1));
                Thread.Sleep(10);
            }

            Assert.IsType<OneFingerDownState>(state);
        }
    }
}
