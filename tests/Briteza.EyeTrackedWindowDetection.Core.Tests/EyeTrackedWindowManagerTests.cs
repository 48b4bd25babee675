using System;
using Briteza.EyeTrackedWindowDetection.Core;
using Briteza.EyeTrackedWindowDetection.Core.RuleProcessing;
using Xunit;

namespace Briteza.EyeTrackedWindowDetection.Core.Tests
{
    public class EyeTrackedWindowManagerTests
    {
        private class RuleMatchingEveryWindow : IgnoreRule
        {
            public IntPtr Asked;
            public override bool Matches(IntPtr windowHandle) { Asked = windowHandle; return true; }
        }

        [Fact]
        public void A_window_an_ignore_rule_matches_is_left_unflagged()
        {
            var rule = new RuleMatchingEveryWindow();

            // Setting the window property (user32) is not reached: off Windows it would throw.
            Assert.False(new EyeTrackedWindowManager(new IgnoreRule[] { rule }).SetEyeTrackedWindowFlag(new IntPtr(0x1234)));
            Assert.Equal(new IntPtr(0x1234), rule.Asked);
        }
    }
}
