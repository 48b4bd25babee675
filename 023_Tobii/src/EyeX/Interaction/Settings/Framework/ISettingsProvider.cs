using System.Collections.Generic;
using Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    /// A store of setting values keyed on dotted setting keys ("GX.Pointers.Enabled"). Get returns
    /// null for a key the store does not hold, so SettingsRoot falls back to the next provider and
    /// finally to the SettingAttribute default.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Raised when values in the store changed, also when another process changed them.
        /// </summary>
        event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        /// <summary>
        /// Whether SettingAttribute.SecondaryKey is looked up when the primary key is missing.
        /// </summary>
        bool HasSecondaryKeySupport { get; }

        string Get(string key);

        void Set(string key, string value);

        void Reset(string key);

        /// <summary>
        /// Removes every value except those whose key starts with one of the excluded keys.
        /// </summary>
        void Reset(IEnumerable<string> excludedSettingsKeys = null);
    }
}
