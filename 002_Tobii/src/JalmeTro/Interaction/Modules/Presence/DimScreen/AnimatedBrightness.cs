using System;
using System.Threading;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.DimScreen
{
	/// <summary>
	/// Basic animation from one brightness value to another. 
	/// 
	/// This is correct in the way that it's using the clock 
	/// to determine the time between evaluations and lock down 
	/// the difference between from and to values. 
	/// 
	/// Since this is a fire and forget animation, you need 
	/// to cancel the token if you wish to stop it.
	/// 
	/// t is normalized [0,1]
	/// </summary>
	internal sealed class AnimatedBrightness
	{
		private readonly CancellationToken _cancellationToken;
		private readonly MonotonicTimestamp _start;
		private readonly ITimeProvider _timeProvider;
		private readonly TimeSpan _duration;
		private readonly double _from;
		private readonly double _to;
		private float _t;

		public AnimatedBrightness(CancellationToken cancellationToken,
			MonotonicTimestamp start, 
			ITimeProvider timeProvider, 
			TimeSpan duration, 
			double from, 
			double to)
		{
			_cancellationToken = cancellationToken;
			_start = start;
			_timeProvider = timeProvider;
			_duration = duration;
			_from = from;
			_to = to;
			_t = 0.0f;
		}

		public bool IsCancellationRequested
		{
			get
			{
				return _cancellationToken.IsCancellationRequested;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return _t >= 1.0f;
			}
		}

		public bool ShouldEvaluate
		{
			get
			{
				return !IsCompleted && !IsCancellationRequested;
			}
		}

		public double ComputeValue()
		{
			var timeSpan = _timeProvider.Timestamp - _start;

			// A zero or negative duration completes on the first evaluation. For a 2 s animation
			// evaluated 500 ms in, t is 0.25.
			_t = _duration.Ticks <= 0 ? 1.0f : (float)MathHelper.Clamp01((float)timeSpan.Ticks / _duration.Ticks);
			// The value goes from _from toward _to; IsCompleted becomes true only after an
			// evaluation has set t to 1.
			return MathHelper.Lerp(_from, _to, _t);
		}
	}
}
