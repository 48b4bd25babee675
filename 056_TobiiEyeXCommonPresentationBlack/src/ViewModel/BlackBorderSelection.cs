namespace Tobii.EyeX.Common.Presentation.BlackBorder.ViewModel
{
    /// <summary>
    /// Black border types
    /// </summary>
    public enum BlackBorderSelection
    {
        /// <summary>
        /// Keep black borders.
        /// </summary>
        BlackBorders,

        /// <summary>
        /// Fill the entire screen.
        /// </summary>
        FullScreen
    }
}
