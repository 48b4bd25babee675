namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    /// <summary>
    /// One circle at the start of a touch event, or two for a two-finger gesture.
    /// </summary>
    public enum TouchVisualizationType
    {
        StartOfEvent,
        TwoFinger
    }
}
