namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Shearable interface.
    /// </summary>
    public interface IShearable
    {
        /// <summary>
        /// Shear about pivot.
        /// </summary>
        Vector2 Shear { get; set; }

        /// <summary>
        /// Horizontal shear about pivot.
        /// </summary>
        float ShearX { get; set; }

        /// <summary>
        /// Vertical shear about pivot.
        /// </summary>
        float ShearY { get; set; }
    }
}
