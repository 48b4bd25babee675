/*
 * Always reports that the new troubleshooter should not be used.
 */
using Tobii.EyeX.Interaction.Core.Settings;

namespace Tobii.EyeX.Interaction.Extensions2
{
    public class TroubleshooterVersionSelector : ITroubleshooterVersionSelector
    {
        public bool UseNewTroubleshooter { get { return false; } }
    }
}
