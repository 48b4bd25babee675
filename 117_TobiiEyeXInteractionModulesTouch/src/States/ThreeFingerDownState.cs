/*
 * Tracks a three-finger touch, timed from construction. Within 210 ms it becomes three-finger
 * moving if the first finger reports Moving; from 210 ms on it becomes held. Dropping to two after
 * 200 ms starts a lift sequence raising ThirdFingerUp and ThirdFingerDown. A fourth finger within
 * 200 ms leads to the four-finger state, and any other count exhausts.
 */
using System;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State used when three fingers are down.
	/// </summary>
	public class ThreeFingerDownState : TouchPadStateBase
	{
		private const int HeldThresholdMs = 210;
		private const int SlowFourthFingerTimeoutMs = 200;
		private const int TapWithThirdFingerTimeoutMs = 200;

		public event EventHandler ThirdFingerUp = delegate { };
		public event EventHandler ThirdFingerDown = delegate { };

		private readonly ITouchPadStateFactory _touchPadStateFactory;
		private readonly ITimestamper _timestamper;
		/// <summary>
		/// Set once at construction; the held, fourth-finger and tap timeouts are all measured from
		/// it.
		/// </summary>
		private readonly double _threeFingersDownMs;
		private double? _thirdFingerUpMs;
		private bool _thirdFingerUpExhausted;

		protected ThreeFingerDownState()
		{
		}

		public ThreeFingerDownState(ITouchPadStateFactory touchPadStateFactory, ITimestamper timestamper)
		{
			_touchPadStateFactory = touchPadStateFactory;
			_timestamper = timestamper;
			_threeFingersDownMs = timestamper.GetTimestampMs();
		}

		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			if (IsTouchPadClean(fingers))
			{
				return _touchPadStateFactory.Create<PristineState>();
			}
			var delta = _timestamper.DeltaTime(_threeFingersDownMs);
			switch (fingers.FingersDownCount)
			{
				case 2:
					// Dropping to two fingers within 200 ms of entering exhausts the gesture
					// instead of counting as a lift.
					if (delta < TapWithThirdFingerTimeoutMs)
					{
						return _touchPadStateFactory.Create<ExhaustedState>();
					}
					// The first two-finger update records when the finger was lifted. A later
					// update more than 100 ms after that raises ThirdFingerUp once, until the third
					// finger comes down again.
					if (!_thirdFingerUpExhausted && _thirdFingerUpMs.HasValue)
					{
						if (_timestamper.DeltaTime(_thirdFingerUpMs.Value) > 100)
						{
							_thirdFingerUpExhausted = true;
							ThirdFingerUp(this, new EventArgs());
						}
					}
					else if (!_thirdFingerUpMs.HasValue)
					{
						_thirdFingerUpMs = _timestamper.GetTimestampMs();
						_thirdFingerUpExhausted = false;
					}
					return this;
				case 3:
					if (delta < HeldThresholdMs)
					{
						if (fingers.FirstFinger.FingerState.Moving)
							return _touchPadStateFactory.Create<ThreeFingerMovingState>();
					}
					// A stored lift time means the third finger was up and is back.
					// ThirdFingerDown fires and the time is cleared, so the next lift starts a
					// fresh ThirdFingerUp cycle.
					if (_thirdFingerUpMs.HasValue)
					{
						_thirdFingerUpMs = null;
						ThirdFingerDown(this, new EventArgs());
					}
					// A lift is kept only after 200 ms, so a returning third finger usually also
					// passes 210 ms here. It then moves to held right after ThirdFingerDown.
					return delta >= HeldThresholdMs
						? _touchPadStateFactory.Create<ThreeFingerHeldState>()
						: this;
				case 4:
					return delta < SlowFourthFingerTimeoutMs
						? _touchPadStateFactory.Create<FourFingerDownState>()
						: _touchPadStateFactory.Create<ExhaustedState>();
				default:
					return _touchPadStateFactory.Create<ExhaustedState>();
			}
		}
	}
}
