namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    ///     The type of gesture detected by the GestureDetector.
    /// </summary>
	public enum GestureType
	{
		/// <summary>
		/// Unknown covers input that matched neither scroll nor pinch.
		/// </summary>
		Unknown,
		Scroll,
		Pinch
	}
}
