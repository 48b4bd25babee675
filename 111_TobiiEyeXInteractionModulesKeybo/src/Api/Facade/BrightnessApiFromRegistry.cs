/*
 * Supplies the brightness API's location and names from user settings. Path looks up the
 * configured registry key through a helper on every read, while Name and DllName come straight
 * from the same settings section. Nothing is cached, so a settings change shows up on the next
 * read.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    using Tobii.EyeX.Interaction.Core.Constraints;
    using Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities;
    using Tobii.EyeX.Interaction.Settings.Configuration;

    // ReSharper disable once CheckNamespace
    public class BrightnessApiFromRegistry : ILoadBrightnessApiInfo
    {
        private readonly IUserSettings _userSettings;

        public string Path
        {
            get { return KeyboardLightHelpers.GetPathFromRegistry(_userSettings.Moonshot.ApiRegistryKeyForPath); }
        }

        public string Name
        {
            get { return _userSettings.Moonshot.ApiName; }
        }

        public string DllName
        {
            get { return _userSettings.Moonshot.ApiDllName; }
        }

        /// <summary>
        /// The settings object is only stored here; each getter reads it later.
        /// </summary>
        public BrightnessApiFromRegistry(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }
    }
}
