using System;
using System.Threading;
using Tobii.Tech.NETCommon.Processes;
using Xunit;

namespace Tobii.Tech.NETCommon.Processes.Tests
{
    public class ProcessesTests
    {
        [Fact]
        public void SecondInstanceOpensTheNamedEventAndSignalsTheFirst()
        {
            var name = Guid.NewGuid().ToString();
            Assert.False(InterProcessSignaller.OpenEventHandler(name, out var missing));
            Assert.Null(missing);
            Assert.False(InterProcessSignaller.OpenAndSet(name));

            // CreateEventHandler sets Windows ACLs, which Mono does not support; the first
            // instance's event is made here as CreateEventHandler makes it, without them.
            var first = new InterProcessSignaller.EventHandler(new EventWaitHandle(false, EventResetMode.ManualReset, name));
            Assert.False(first.Wait(0));
            Assert.True(InterProcessSignaller.OpenAndSet(name));
            Assert.True(first.Wait(1000));
            Assert.True(first.Reset());
            Assert.False(first.Wait(0));

            first.Dispose();
            Assert.False(first.Set());
            Assert.False(first.Wait(0));
        }

        [Fact]
        public void GlobalMutexIsNotObtainedWhileAnotherHolderHasIt()
        {
            var guid = Guid.NewGuid();
            Assert.True(MutexHelpers.TryGetGlobalMutex(guid));

            using (new Mutex(true, $"Global\\{{{guid}}}"))
            {
                Assert.False(MutexHelpers.TryGetGlobalMutex(guid));
            }
        }
    }
}
