namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Fadeable interface.
    /// </summary>
    public interface IFadeable
    {
        /// <summary>
        /// Opacity.
        /// </summary>
        float Opacity { get; set; }
    }
}
