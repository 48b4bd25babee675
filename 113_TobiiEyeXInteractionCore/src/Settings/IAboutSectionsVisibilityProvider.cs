/*
 * Decides whether the update-check and help-us-improve About sections are shown.
 */
namespace Tobii.EyeX.Interaction.Core.Settings
{
    public interface IAboutSectionsVisibilityProvider
    {
        bool CheckForUpdateVisible { get; }
        bool HelpUsImproveVisible { get; }
    }
}
