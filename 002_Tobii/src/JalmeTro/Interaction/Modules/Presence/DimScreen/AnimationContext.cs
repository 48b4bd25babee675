using System;
using System.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.DimScreen
{
	/// <summary>
	/// Animation context
	/// 
	/// Wraps special data such as a time provider and cancellation token
	/// frees us from writing lengthy method parameters.
	/// </summary>
	internal sealed class AnimationContext
	{
		public AnimationContext(CancellationToken cancellationToken,
			ITimeProvider timeProvider,
			MonotonicTimestamp animationStartTimestamp,
			float normalizedTargetBrightness)
		{
			CancellationToken = cancellationToken;
			TimeProvider = timeProvider;
			AnimationStart = animationStartTimestamp;
			NormalizedTargetBrightness = normalizedTargetBrightness;
		}

		public CancellationToken CancellationToken { get; }
		public ITimeProvider TimeProvider { get; }
		public MonotonicTimestamp AnimationStart { get; }
		/// <summary>
		/// This is a brightness target normalised to [0,1], not a byte value.
		/// </summary>
		public float NormalizedTargetBrightness { get; }
	}
}
