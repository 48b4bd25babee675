using System;
using System.Linq.Expressions;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public static class UserSettingsExtensions
    {
        /// <summary>
        /// The returned handle keeps the callback in step with the setting; dispose it to stop
        /// updates.
        /// </summary>
        public static IDisposable SubscribeToSetting(this IUserSettings settings, Type type, string propertyName, Action<String> setLocalField)
        {
            return new Subscription(settings, setLocalField, type, propertyName);
        }

        private class Subscription : IDisposable
        {
            private readonly IUserSettings _settings;
            private readonly Action<String> _setLocalField;
            private readonly String _propertyName;
            private readonly Type _type;

            public Subscription(IUserSettings settings, Action<String> setLocalField, Type type, String propertyName)
            {
                _settings = settings;
                _setLocalField = setLocalField;
                _type = type;
                _propertyName = propertyName;
                // Runs once before the handler is attached, so the callback receives the current
                // value immediately instead of waiting for the first settings change.
                UpdateLocalSetting();
                settings.SettingsUpdated += SettingsOnSettingsUpdated;
            }

            private void SettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs args)
            {
                UpdateLocalSetting();
            }

            private void UpdateLocalSetting()
            {
                // Logged on every refresh, including the initial one.
                this.LogDebug("Updating local value from: " + _propertyName);
                var valueString = _settings.GetSettingValue(_type, _propertyName);
                _setLocalField(valueString);
            }

            public void Dispose()
            {
                // After this, settings changes no longer reach the callback; the settings object
                // would otherwise keep this subscription and its callback alive.
                _settings.SettingsUpdated -= SettingsOnSettingsUpdated;
            }
        }
    }
}
