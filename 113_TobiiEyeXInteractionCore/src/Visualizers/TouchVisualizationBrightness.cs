namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    /// <summary>
    /// The colour scheme of the touch point: fixed, or picked from the screen brightness behind it.
    /// </summary>
    public enum TouchVisualizationBrightness
    {
        Low,
        Light,
        High,
        Auto
    }
}
