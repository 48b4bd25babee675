/*
 * Pairs a setting key, built from an expression that selects an IUserSettings property, with a
 * fixed default value that is reported as a string through ISettingValue.
 */
using System;
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Branding
{
    public class SettingValue<T> : ISettingValue where T : struct
    {
        private readonly Expression<Func<IUserSettings, T>> _propertyExpression;

        private readonly T _defaultValue;

        public SettingValue(Expression<Func<IUserSettings, T>> propertyExpression, T defaultValue)
        {
            _propertyExpression = propertyExpression;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// The key is rebuilt from the expression on every read, while Value always returns the
        /// default passed to the constructor.
        /// </summary>
        public string Key => SettingsUtils.BuildSettingKeyFromExpression(_propertyExpression);

        public string Value => _defaultValue.ToString();
    }
}
