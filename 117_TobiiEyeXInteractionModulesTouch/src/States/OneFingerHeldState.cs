/*
 * Watches a held single finger for a second-finger tap. When a second finger lands, its time is
 * stored. If the count returns to one, Tapped fires and the time is cleared. Dragging, more
 * fingers, or a second finger held longer than 300 ms exhausts the gesture.
 */
using System;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State for when one finger at a time has been down.
	/// </summary>
	public class OneFingerHeldState : TouchPadStateBase
	{
		const int MaxHeldTimeForTap = 300;
		private readonly ITouchPadStateFactory _touchPadStateFactory;
		private readonly ITimestamper _timestamper;
		private double? _twoFingersDownMs;

		public event EventHandler Tapped = delegate { };

		protected OneFingerHeldState()
		{
		}

		public OneFingerHeldState(ITouchPadStateFactory touchPadStateFactory, ITimestamper timestamper)
		{
			_touchPadStateFactory = touchPadStateFactory;
			_timestamper = timestamper;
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
				// Reached only for zero fingers whose state is nonzero without bit 0x4000; it
				// still returns to pristine.
				case 0:
					return _touchPadStateFactory.Create<PristineState>();
				case 1:
					if (_twoFingersDownMs.HasValue)
					{
						_twoFingersDownMs = null;
						Tapped(this, new EventArgs());
					}
					return this;
				case 2:
					if (!_twoFingersDownMs.HasValue)
					{
						_twoFingersDownMs = _timestamper.GetTimestampMs();
					}
					// Timed from the first two-finger update; for example, both fingers still down
					// 350 ms later exhausts.
					if (_timestamper.DeltaTime(_twoFingersDownMs.Value) > MaxHeldTimeForTap)
					{
						return _touchPadStateFactory.Create<ExhaustedState>();
					}
					return this;
				default:
					return _touchPadStateFactory.Create<ExhaustedState>();
			}
		}
	}
}
