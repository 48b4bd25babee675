using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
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
    }
}
