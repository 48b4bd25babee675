namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Interface for a solid brush.
    /// </summary>
    internal interface ISolidBrush : IBrush
    {
        /// <summary>
        /// Get solid brush color.
        /// </summary>
        /// <returns>Brush color.</returns>
        Color GetColor();
    }
}
