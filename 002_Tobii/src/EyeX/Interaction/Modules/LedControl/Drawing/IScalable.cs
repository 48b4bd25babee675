namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Scalable interface.
    /// </summary>
    public interface IScalable
    {
        /// <summary>
        /// Scale about pivot.
        /// </summary>
        Vector2 Scale { get; set; }

        /// <summary>
        /// Horizontal scale about pivot.
        /// </summary>
        float ScaleX { get; set; }

        /// <summary>
        /// Vertical scale about pivot.
        /// </summary>
        float ScaleY { get; set; }
    }
}
