namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Available scroll gestures.
    /// </summary>
	public enum ScrollType
	{
        /// <summary>
        /// Scrolling in lines, like scrolling with a mouse wheel.
        /// </summary>
		VerticalHorizontal,

        /// <summary>
        /// Scrolling in a continous motion, like browsing up and down on iPhone.
        /// </summary>
		Radial
	}
}
