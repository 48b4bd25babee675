/*
 * Turns a stream of head positions into a smoothed movement score. Update records one entry per
 * sample in a bounded FIFO queue, holding the distance moved since the last valid position and the
 * time. Movement weights the recent entries whose distance is within the threshold band by how
 * fresh they are. It scales the sum and blends it with the previous score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.JalmeTro.Interaction.Settings.Configuration.Screentime;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime
{
	internal sealed class MovementModel
	{
		private readonly ITimeProvider _timeProvider;
		private readonly int _maxNumberOfsamples;
		private readonly double _scaleFactor;
		private readonly double _weight;
		private readonly double _minDeltaMovementThreshold;
		private readonly double _maxDeltaMovementThreshold;
		private readonly TimeSpan _maxAge;
		private readonly Queue<MovementData> _movements;

		private Vector3 _lastHeadPosition;
		private bool _hasLastHeadPosition;
		private double _previousMovementPercentage;

		public MovementModel(ITimeProvider timeProvider, MovementSettings movementSettings)
		{
			_timeProvider = timeProvider;
			_maxNumberOfsamples = movementSettings.MaximumNumberOfSamples;
			_scaleFactor = movementSettings.ScaleFactor;
			_weight = movementSettings.Weight;
			_minDeltaMovementThreshold = movementSettings.MinDeltaMovementThreshold;
			_maxDeltaMovementThreshold = movementSettings.MaxDeltaMovementThreshold;
			_maxAge = TimeSpan.FromSeconds(movementSettings.MaxAge);
			_movements = new Queue<MovementData>(_maxNumberOfsamples);
		}

		/// <summary>
		/// A sample with invalid validity is still queued, with distance 0, and leaves the last
		/// position unchanged. The next valid sample therefore measures its distance across the
		/// gap. The first valid sample also records 0.
		/// </summary>
		public void Update(LowFreqHeadPositionData data)
		{
			var headPosition = new Vector3(data.Position.X, data.Position.Y, data.Position.Z);

			var validPosition = data.Validity == Validity.Valid;
			var movementData = new MovementData { Distance = 0.0, Time = _timeProvider.UtcNow };
			if (validPosition)
			{
				if (_hasLastHeadPosition)
				{
					movementData.Distance = Vector3.Distance(headPosition, _lastHeadPosition);
				}

				_lastHeadPosition = headPosition;
				_hasLastHeadPosition = true;
			}

			// The queue is capped at the configured maximum by dropping the oldest entry before
			// adding a new one.
			if (_movements.Count == _maxNumberOfsamples)
			{
				_movements.Dequeue();
			}

			_movements.Enqueue(movementData);
		}

		public double Movement()
		{
			var now = _timeProvider.UtcNow;
			var timeLimit = now - _maxAge;
			// Each qualifying entry counts linearly from 1 when new down to 0 at the maximum age.
			// With a 10 s age, an entry 4 s old adds 0.6. The sum is then multiplied by the scale
			// factor and the weight.
			var newMovementPercentage =
				_movements.Where(m => m.Time > timeLimit && m.Distance >= _minDeltaMovementThreshold && m.Distance <= _maxDeltaMovementThreshold)
				          .Sum(m => (_maxAge - (now - m.Time)).TotalSeconds / _maxAge.TotalSeconds) * _scaleFactor * _weight;

			// This is exponential smoothing. With a weight of 0.2, a new value of 0.3 and a
			// previous value of 0.5, the result is 0.3 + 0.5 × 0.8 = 0.7.
			var totalMovementPercentage = newMovementPercentage + _previousMovementPercentage * (1.0 - _weight);
			// Only the stored value is capped at 1.0. The returned value can exceed 1, which the
			// caller turns into more than 100 percent.
			_previousMovementPercentage = Math.Min(totalMovementPercentage, 1.0);
			return totalMovementPercentage;
		}

		private struct MovementData
		{
			public double Distance;
			public DateTime Time;
		}
	}
}
