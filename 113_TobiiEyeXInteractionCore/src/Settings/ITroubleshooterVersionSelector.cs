/*
 * Says whether the new troubleshooter should be used instead of the old one.
 */
namespace Tobii.EyeX.Interaction.Core.Settings
{
    public interface ITroubleshooterVersionSelector
    {
        bool UseNewTroubleshooter { get;  }
    }
}
