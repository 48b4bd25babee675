using System;
using System.Threading;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Xunit;

namespace Tobii.Experience.Streaming.Api.Tests
{
    public class CallerTests
    {
        [Fact]
        public void CallsQueuedAfterAFailingCallStillRun()
        {
            using (var ran = new ManualResetEventSlim())
            using (var caller = new ThreadCallerFactory().Create())
            {
                caller.AddCall(0, _ => throw new InvalidOperationException());
                caller.AddCall(0, _ => ran.Set());

                Assert.True(ran.Wait(TimeSpan.FromSeconds(5)));
            }
        }
    }
}
