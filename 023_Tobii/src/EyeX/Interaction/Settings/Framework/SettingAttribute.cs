using System;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingAttribute : Attribute
    {
        /// <summary>
        /// Values are stored as strings. The default is used when no provider has a value.
        /// </summary>
        public SettingAttribute(string defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        ///     Gets the default value of the setting.
        /// </summary>
        public string DefaultValue { get; private set; }

        /// <summary>
        ///     Gets or sets a description of the setting.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets whether the setting should be stored on disk and thus persisted among different runs of the application.
        /// </summary>
        public bool IsPersistent { get; set; }

        /// <summary>
        ///     The setting secondary key. Will be queried if the primary key is not found. Thus the primary setting will have
        ///     precedence.
        ///     The secondary key will be used in places where there is no concept of a root setting, i.e.
        ///     BrandingConfigSettingsProvider.
        /// </summary>
        public string SecondaryKey { get; set; }

        /// <summary>
        ///     Gets or sets whether the setting value is emulated, i.e. only user can change it, not the program's components.
        /// </summary>
        public bool IsEmulatedValue { get; set; }
    }
}
