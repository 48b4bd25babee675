using System.Collections.Generic;
using Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    ///     Settings provider taking the settings from the Branding Config as its source. Being in the
    ///     tail-end of the priority list means it will be overridden by all other providers, thereby
    ///     acting as a fallback. <see cref="Set" />/<see cref="Reset(string)" /> do nothing.
    /// </summary>
    public class BrandingConfigSettingsProvider : ISettingsProvider
    {
        private readonly IDictionary<string, string> _settingsDictionary;

        public BrandingConfigSettingsProvider(IDictionary<string, string> settingsDictionary)
        {
            _settingsDictionary = settingsDictionary;
        }

        /// <summary>
        /// This provider never raises updates, so subscriptions are ignored and the handler is not
        /// kept.
        /// </summary>
        public event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated
        {
            add { }
            remove { }
        }

        /// <summary>
        ///     True.
        /// </summary>
        public bool HasSecondaryKeySupport
        {
            get { return true; }
        }

        public string Get(string key)
        {
            if (!_settingsDictionary.ContainsKey(key))
            {
                return null;
            }
            return _settingsDictionary[key];
        }

        /// <summary>
        /// Writes are discarded. This provider acts as a read-only fallback.
        /// </summary>
        public void Set(string key, string value)
        {
        }

        public void Reset(string key)
        {
        }

        public void Reset(IEnumerable<string> excludedSettingsKeys = null)
        {
        }
    }
}
