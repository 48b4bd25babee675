using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Threading;
using Xunit;

namespace Tobii.Tech.NETCommon.Threading.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void AtomicFlagTestAndSetReportsWhetherItWasAlreadySet()
        {
            var flag = new AtomicFlag();
            Assert.False(flag.TestAndSet());
            Assert.True(flag.TestAndSet());
            flag.Clear();
            Assert.False(flag.TestAndSet());
        }

        [Fact]
        public void CompareAndSetSwapsOnlyWhenTheExpectedValueIsStored()
        {
            var number = new AtomicLong(5);
            Assert.False(number.CompareAndSet(4, 6));
            Assert.True(number.CompareAndSet(5, 6));
            Assert.Equal(6, number.Get());

            var boolean = new AtomicBool();
            Assert.False(boolean.CompareAndSet(true, false));
            Assert.True(boolean.CompareAndSet(false, true));
            Assert.True(boolean.Get());

            var span = new AtomicTimeSpan(TimeSpan.FromSeconds(2));
            Assert.False(span.CompareAndSet(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3)));
            Assert.True(span.CompareAndSet(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3)));
            Assert.Equal(TimeSpan.FromSeconds(3), span.Get());
        }

        [Fact]
        public async Task SingleThreadInvokeSkipsWhileBusyAndReleasesTheLockWhenTheActionThrows()
        {
            var gate = new object();
            var calls = 0;
            using (var inside = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var first = Task.Run(() => Concurrent.SingleThreadInvoke(gate, () => { calls++; inside.Set(); release.Wait(); }));
                inside.Wait();
                await Task.Run(() => Concurrent.SingleThreadInvoke(gate, () => calls += 10));
                release.Set();
                await first;
            }
            Assert.Equal(1, calls);

            Assert.Throws<InvalidOperationException>(() => Concurrent.SingleThreadInvoke(gate, () => throw new InvalidOperationException()));
            Assert.True(await Task.Run(() => Monitor.TryEnter(gate)));
        }
    }
}
