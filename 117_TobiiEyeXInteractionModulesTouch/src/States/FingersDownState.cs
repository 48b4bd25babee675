/*
 * Unpacks a packed finger-count integer: the low byte is the number of fingers down and the next
 * byte the maximum simultaneous count. Any int converts implicitly.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public struct FingersDownState
	{
		private readonly int _extraFingerState;
		private readonly byte _downCount;
		private readonly byte _maxCount;

		public FingersDownState(int extraFingerState)
		{
			_extraFingerState = extraFingerState;

			//5.2.5 Number of fingers - low byte (0-255)
			_downCount = (byte)(extraFingerState & 0xFF);
			//5.2.5 Maximum simultaneous finger count - high byte (0-255)
			_maxCount = (byte)((extraFingerState & 0xFF00) >> 8);
		}

		public int DownCount { get { return _downCount; } }
		public int MaxCount { get { return _maxCount; } }

		public static implicit operator FingersDownState(int extraFingerState)
		{
			return new FingersDownState(extraFingerState);
		}

		public override string ToString()
		{
			// Shows the raw packed value in hex; for example, 0x00000302 means two fingers down
			// and a maximum of three.
			return String.Format("0x{0:X8}", _extraFingerState);
		}
	}
}
