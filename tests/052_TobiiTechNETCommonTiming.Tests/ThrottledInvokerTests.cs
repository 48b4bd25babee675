using System;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.Tech.NETCommon.Timing.Tests
{
    public class ThrottledInvokerTests
    {
        [Fact]
        public void RepeatedTriggersRunOnlyTheLastActionOnceAfterTheDelay()
        {
            var factory = new VirtualTimerFactory(new VirtualTimeProvider());
            var calls = "";
            using (var invoker = new ThrottledInvoker(factory))
            {
                invoker.Trigger(() => calls += "a", 100);
                factory.VirtualTimeProvider.Tick(TimeSpan.FromMilliseconds(60));
                invoker.Trigger(() => calls += "b", 100);
                factory.VirtualTimeProvider.Tick(TimeSpan.FromMilliseconds(60));
                Assert.Equal("", calls);
                factory.VirtualTimeProvider.Tick(TimeSpan.FromMilliseconds(60));
                Assert.Equal("b", calls);
                Assert.False(invoker.IsRunning);
            }
        }

        [Fact]
        public void IgnoreIfAlreadyTriggeredKeepsTheFirstDueTime()
        {
            var factory = new VirtualTimerFactory(new VirtualTimeProvider());
            var calls = 0;
            using (var invoker = new ThrottledInvoker(factory))
            {
                invoker.Trigger(() => calls++, 100);
                factory.VirtualTimeProvider.Tick(TimeSpan.FromMilliseconds(60));
                invoker.Trigger(() => calls += 10, 100, TriggerMethod.IgnoreIfAlreadyTriggered);
                factory.VirtualTimeProvider.Tick(TimeSpan.FromMilliseconds(50));
                Assert.Equal(10, calls);
            }
        }
    }
}
