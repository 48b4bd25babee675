/*
 * Reads a single boolean flag, HasQuitOption, from the package local settings supplied by
 * IExperienceAppData.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
    internal sealed class ExperienceAppLocalSettings : IExperienceAppLocalSettings
    {
        private readonly IExperienceAppData _experienceAppData;

        public bool HasQuitOption
        {
            get
            {
                // A null settings dictionary, a missing key or a false value all give false. A
                // stored value that is not a boolean makes the cast throw.
                var localSettings = _experienceAppData.LocalSettingsValues;
                return localSettings != null &&
                       localSettings.ContainsKey("HasQuitOption") &&
                       (bool) localSettings["HasQuitOption"];
            }
        }

        public ExperienceAppLocalSettings(IExperienceAppData experienceAppData)
        {
            _experienceAppData = experienceAppData;
        }
    }
}
