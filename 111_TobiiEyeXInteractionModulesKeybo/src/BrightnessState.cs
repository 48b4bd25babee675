/*
 * Status values reported by brightness changes, including reaching the minimum or maximum.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public enum BrightnessState
    {
        None,
        Error,
        Working,
        Min,
        Max
    }
}
