/*
 * Keeps a caller's local copy of one user setting in sync. Subscribing reads the setting's current
 * value as invariant-culture text and passes it to the caller's setter at once, then again on
 * every SettingsUpdated event until the subscription is disposed. The value is found by
 * reflection, following property names from the settings root down to the object that holds the
 * containing type's settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public static class UserSettingsExtensions
    {
        public static IDisposable SubscribeToSetting(this IUserSettings settings, Type type, string propertyName, Action<String> setLocalField)
        {
            return new Subscription(settings, setLocalField, type, propertyName);
        }

        /// <summary>
        /// The setting's current value as text, read from the settings object of the containing
        /// type, which is reached from the root along the settings structure's property names.
        /// </summary>
        internal static string GetSettingValue(this IUserSettings settings, Type containingType, string propertyName)
        {
            // Walking up from the type's node gives names from leaf to root, and the root itself
            // is not pushed. The stack reverses this order so the names can be followed from the
            // settings object downward.
            var names = new Stack<string>();
            for (var node = settings.Structure.Settings[containingType]; node.Parent != null; node = node.Parent)
            {
                names.Push(node.Name);
            }

            object owner = settings;
            foreach (var name in names)
            {
                owner = owner.GetType().GetProperty(name).GetValue(owner);
            }

            return Convert.ToString(containingType.GetProperty(propertyName).GetValue(owner), CultureInfo.InvariantCulture);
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
                // The first read happens before the event is hooked, so the caller gets a value
                // right away instead of waiting for the first update.
                UpdateLocalSetting();
                settings.SettingsUpdated += SettingsOnSettingsUpdated;
            }

            private Task SettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs args)
            {
                UpdateLocalSetting();
                // The update runs synchronously, so the handler returns an already completed task.
                return Task.CompletedTask;
            }

            private void UpdateLocalSetting()
            {
                this.LogDebug("Updating local value from: " + _propertyName);
                var valueString = _settings.GetSettingValue(_type, _propertyName);
                _setLocalField(valueString);
            }

            public void Dispose()
            {
                // After unhooking, later updates no longer call the caller's setter.
                _settings.SettingsUpdated -= SettingsOnSettingsUpdated;
            }
        }
    }
}
