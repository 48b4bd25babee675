using System;

namespace Briteza.EyeTrackedWindowDetection.Core.RuleProcessing
{
    /// <summary>
    /// A kind of window that is never marked as eye tracked.
    /// </summary>
    public abstract class IgnoreRule
    {
        public abstract bool Matches(IntPtr windowHandle);
    }
}
