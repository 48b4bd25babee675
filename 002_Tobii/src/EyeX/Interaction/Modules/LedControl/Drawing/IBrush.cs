namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Interface for a brush.
    /// </summary>
    public interface IBrush
    {
        /// <summary>
        /// Get color at some relative point.
        /// </summary>
        /// <param name="bounds">The desired bounds.</param>
        /// <param name="point">The position [0, 1] in bounds coordinate frame.</param>
        /// <returns>Color at point.</returns>
        Color GetColor(Bounds bounds, Vector2 point);
    }
}
