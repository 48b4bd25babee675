/*
 * Reports both about-page sections, update checking and help-us-improve, as always visible to any
 * caller.
 */
using Tobii.EyeX.Interaction.Core.Settings;

namespace Tobii.EyeX.Interaction.Extensions2
{
    public class AboutSectionsVisibilityProvider : IAboutSectionsVisibilityProvider
    {
        public bool CheckForUpdateVisible { get { return true; } }
        public bool HelpUsImproveVisible { get { return true; } }
    }
}
