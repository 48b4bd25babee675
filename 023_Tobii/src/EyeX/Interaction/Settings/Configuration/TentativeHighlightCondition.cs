/*
 * Three choices for when a tentative highlight shows; the accelerator settings default to Never.
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public enum TentativeHighlightCondition
    {
        Never,
        Always,
        OnlyForBigEnough
    }
}
