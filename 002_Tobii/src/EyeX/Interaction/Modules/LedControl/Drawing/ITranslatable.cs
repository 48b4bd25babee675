namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Translatable interface.
    /// </summary>
    public interface ITranslatable
    {
        /// <summary>
        /// Translation.
        /// </summary>
        Vector2 Translation { get; set; }

        /// <summary>
        /// Horizontal translation.
        /// </summary>
        float TranslateX { get; set; }

        /// <summary>
        /// Vertical translation.
        /// </summary>
        float TranslateY { get; set; }
    }
}
