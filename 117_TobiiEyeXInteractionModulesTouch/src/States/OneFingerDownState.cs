/*
 * Decides what a single touch becomes: moving, held, or a multi-finger state. The touch-down time
 * is taken at construction. Each update adds the finger's delta to a decaying sum that estimates
 * speed. Dragging exhausts the gesture, a clean pad returns to pristine, and extra fingers hand
 * off through the factory.
 */
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State used when one finger is down.
	/// </summary>
	public class OneFingerDownState : TouchPadStateBase
	{
		public static int FingerHeldTime { get { return (int)(0.2 * 1000); } }
		public static int OneFingerDownToMovingTime { get { return (int)(0.1 * 1000); } }

		private const double FingerMovingMinVelocity = 0.2;
		private const double BuildupDecayFactor = 0.8;

		private readonly ITouchPadStateFactory _touchPadStateFactory;
		private readonly ITimestamper _timestamper;
		private readonly double _touchedDown;
		private Vector2 _movingDeltaBuildup = Vector2.Zero;
		private int _motionCount;

		protected OneFingerDownState()
		{
		}
		
		public OneFingerDownState(ITouchPadStateFactory touchPadStateFactory, ITimestamper timestamper)
		{
			_touchPadStateFactory = touchPadStateFactory;
			_timestamper = timestamper;
			_touchedDown = timestamper.GetTimestampMs();
		}

		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			if (fingers.AnyFingerIsDragging)
			{
				return _touchPadStateFactory.Create<ExhaustedState>();
			}
			if (IsTouchPadClean(fingers))
			{ 
				return _touchPadStateFactory.Create<PristineState>();
			}

			switch (fingers.FingersDownCount)
			{
				case 1:
					var delta = _timestamper.DeltaTime(_touchedDown);
					// The decay uses total time since touch-down, not time since the last update.
					// At delta 500 ms the sum is multiplied by 1 - 0.8 * 0.5 = 0.6, and from 1250
					// ms on it is zeroed before the new delta is added.
					_movingDeltaBuildup *= System.Math.Max(0.0, 1.0 - BuildupDecayFactor * delta / 1000.0);
					_movingDeltaBuildup += fingers.FirstFinger.Delta;
					// The rate is length per second. At delta 0 it is infinite or NaN, but the
					// delta >= 100 test below keeps that from choosing a state.
					var rate = (_movingDeltaBuildup.Length() / delta) * 1000;
					if (delta >= OneFingerDownToMovingTime && (rate > FingerMovingMinVelocity))
					{
						return _touchPadStateFactory.Create<OneFingerMovingState>();
					}
					if (fingers.FirstFinger.FingerState.Motion)
						_motionCount++;
					// Held needs at least 200 ms since touch-down and fewer than five updates with
					// the Motion flag set. Moving is tested first, so a finger fast enough after
					// 100 ms never becomes held.
					if (delta >= FingerHeldTime && _motionCount < 5)
					{
						return _touchPadStateFactory.Create<OneFingerHeldState>();
					}
					return this;
				case 2:
					return _touchPadStateFactory.Create<TwoFingerDownState>();
				case 3:
					return _touchPadStateFactory.Create<ThreeFingerDownState>();
				case 4:
					// A fourth finger counts only within 200 ms of the first touch; later, the
					// break falls through to exhausted.
					if (_timestamper.DeltaTime(_touchedDown) < 200) // SlowFourthFingerTimeoutMs
					{
						return _touchPadStateFactory.Create<FourFingerDownState>();
					}
					break;
				default:
					return _touchPadStateFactory.Create<ExhaustedState>();
				}
			return _touchPadStateFactory.Create<ExhaustedState>();
			}
	}
}
