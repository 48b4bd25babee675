namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Simple description of direction.
    /// </summary>
	public enum SimpleDirection
	{
		/// <summary>
		/// Only the four axis directions; diagonal movement is not represented.
		/// </summary>
		Up,
		Down,
		Left,
		Right
	}
}
