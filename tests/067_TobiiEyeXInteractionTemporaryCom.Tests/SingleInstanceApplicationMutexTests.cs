using System;
using Xunit;

namespace Tobii.EyeX.Interaction.TemporaryCommon.Tests
{
    public class SingleInstanceApplicationMutexTests
    {
        [Fact]
        public void OnlyTheFirstInstanceOfAnApplicationIsFirst()
        {
            var application = Guid.NewGuid().ToString("N");

            using (var first = new SingleInstanceApplicationMutex(application, false))
            using (var second = new SingleInstanceApplicationMutex(application, false))
            {
                Assert.True(first.IsFirstInstance);
                Assert.False(second.IsFirstInstance);
            }
        }
    }
}
