using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Common.Utils;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Common.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ConcatWithLastItemPassesOnTheFollowUpOfASourceThatCompletesAtOnce()
        {
            var followUp = new Subject<int>();
            var received = new List<int>();

            using (Observable.Return(1).ConcatWithLastItem(last => followUp).Subscribe(received.Add))
            {
                followUp.OnNext(2);
            }

            Assert.Equal(new[] { 1, 2 }, received);
        }

        [Fact]
        public void SampleWithoutDelayPassesOnALoneFirstValueOnce()
        {
            var source = new Subject<int>();
            var received = new List<int>();

            using (source.SampleWithoutDelay(TimeSpan.FromMilliseconds(20)).Subscribe(received.Add))
            {
                source.OnNext(1);
                Thread.Sleep(200);
            }

            Assert.Equal(new[] { 1 }, received);
        }

        [Fact]
        public void ThrottledInvokerInvokesAKeyTriggeredAgainAfterReset()
        {
            using (var invoked = new ManualResetEventSlim())
            using (var invoker = new ThrottledInvoker<int>(key => invoked.Set()))
            {
                invoker.Trigger(1, TriggerMethod.IgnoreIfAlreadyTriggered, 60000);
                invoker.Reset(1);
                invoker.Trigger(1, TriggerMethod.IgnoreIfAlreadyTriggered, 10);

                Assert.True(invoked.Wait(5000));
            }
        }
    }
}
