/*
 * Reads single flags out of a raw finger-state integer, each property testing one bit. It converts
 * back to int implicitly, so IsTouchPadClean can test raw bits directly.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public struct SynapticsFingerState
	{
		private readonly int _fingerState;

		public SynapticsFingerState(int fingerState)
		{
			_fingerState = fingerState;
		}

		/// <summary>
		/// False only for an all-zero value; any set bit, named below or not, makes it true.
		/// </summary>
		public bool HasValue { get { return _fingerState != 0; } }
		public bool Present { get { return (_fingerState & 0x00002000) != 0; } }
		public bool Prox { get { return (_fingerState & 0x00000200) != 0; } }
		public bool Touch { get { return (_fingerState & 0x00000400) != 0; } }
		public bool Heavy { get { return (_fingerState & 0x00000800) != 0; } }
		public bool Press { get { return (_fingerState & 0x00001000) != 0; } }
		public bool Motion { get { return (_fingerState & 0x00400000) != 0; } }
		public bool Moving { get { return (_fingerState & 0x00800000) != 0; } }
		public bool Drag { get { return (_fingerState & 0x00020000) != 0; } }
		public bool Draglock { get { return (_fingerState & 0x00040000) != 0; } }
		public bool Tap { get { return (_fingerState & 0x00010000) != 0; } }
		public bool TwoFingerTap { get { return (_fingerState & 0x40000000) != 0; } }
		/// <summary>
		/// int.MinValue is the sign bit, 0x80000000, which has no positive int literal.
		/// </summary>
		public bool ThreeFingerTap { get { return (_fingerState & int.MinValue) != 0; } }

		public static implicit operator int(SynapticsFingerState value)
		{
			return value._fingerState;
		}
	}
}
