namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Rotatable interface.
    /// </summary>
    public interface IRotatable
    {
        /// <summary>
        /// Rotation angle about pivot in degrees.
        /// </summary>
        float RotationAngleDegrees { get; set; }
    }
}
