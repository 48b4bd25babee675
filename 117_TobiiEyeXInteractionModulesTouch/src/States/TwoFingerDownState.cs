/*
 * Handles a two-finger touch, timed from construction. A third finger within 200 ms means a
 * three-finger gesture, and a fourth within 200 ms the four-finger state. A later third finger
 * counts as a tap: it is timestamped on arrival, and Tapped fires once the count returns to two.
 * Moving on the first finger starts two-finger movement. Dragging, other counts, or a third finger
 * held over 200 ms exhausts.
 */
using System;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State used when two fingers are down.
	/// </summary>
	public class TwoFingerDownState : TouchPadStateBase
	{
		public event EventHandler Tapped = delegate { };

		private readonly ITouchPadStateFactory _touchPadStateFactory;
		private readonly ITimestamper _timestamper;
		private readonly double _twoFingersDownMs;
		private double? _threeFingersDownMs;

		protected TwoFingerDownState()
		{
		}
		
		public TwoFingerDownState(ITouchPadStateFactory touchPadStateFactory, ITimestamper timestamper)
		{
			_touchPadStateFactory = touchPadStateFactory;
			_timestamper = timestamper;
			_twoFingersDownMs = timestamper.GetTimestampMs();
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
				case 2:
					// Checked before Moving, so a finished tap fires even while the fingers move.
					if (_threeFingersDownMs.HasValue)
					{
						_threeFingersDownMs = null;
						Tapped(this, new EventArgs());
						return this;
					}
					if (fingers.FirstFinger.FingerState.Moving)
					{
						return _touchPadStateFactory.Create<TwoFingerMovingState>();
					}
					return this;
				case 3:
					// FingerHeldTime is 200 ms, so an early third finger hands over to the
					// three-finger state.
					if (_timestamper.DeltaTime(_twoFingersDownMs) < OneFingerDownState.FingerHeldTime)
					{
						return _touchPadStateFactory.Create<ThreeFingerDownState>();
					}
					if (!_threeFingersDownMs.HasValue)
					{
						_threeFingersDownMs = _timestamper.GetTimestampMs();
					}
					// For example, two fingers down at 0 ms and a third at 500 ms; still three at
					// 750 ms exhausts.
					if (_timestamper.DeltaTime(_threeFingersDownMs.Value) > 200) // TapWithThirdFingerTimeoutMs
					{
						return _touchPadStateFactory.Create<ExhaustedState>();
					}
					return this;
				case 4:
					return _timestamper.DeltaTime(_twoFingersDownMs) < OneFingerDownState.FingerHeldTime
						? _touchPadStateFactory.Create<FourFingerDownState>()
						: _touchPadStateFactory.Create<ExhaustedState>();
				default:
					return _touchPadStateFactory.Create<ExhaustedState>();
			}
		}
	}
}
