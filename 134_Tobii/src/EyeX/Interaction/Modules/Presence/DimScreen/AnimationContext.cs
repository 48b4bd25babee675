/*
 * Unchanging bundle of what one dim animation run shares across all its screens: the cancellation
 * token, the clock, one common start timestamp and the target brightness. Because the start is
 * captured once, every screen's fade measures elapsed time from the same moment.
 */
using System.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    internal sealed class AnimationContext
    {
        public AnimationContext(CancellationToken cancellationToken, ITimeProvider timeProvider, MonotonicTimestamp animationStartTimestamp, float normalizedTargetBrightness)
        {
            CancellationToken = cancellationToken;
            TimeProvider = timeProvider;
            AnimationStart = animationStartTimestamp;
            NormalizedTargetBrightness = normalizedTargetBrightness;
        }

        public CancellationToken CancellationToken { get; }
        public ITimeProvider TimeProvider { get; }
        public MonotonicTimestamp AnimationStart { get; }
        public float NormalizedTargetBrightness { get; }
    }
}
