namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Available TwoFinger gesture behaviors.
    /// </summary>
	public enum TwoFingerBehavior
	{
		/// <summary>
		/// Unknown is the value before a two finger behaviour has been decided.
		/// </summary>
		Unknown,
		Scroll,
		Pinch
	}
}
