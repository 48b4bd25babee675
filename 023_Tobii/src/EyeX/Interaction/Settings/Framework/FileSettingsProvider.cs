/*
 * Serves settings from the application's appSettings section through an in-memory cache that is
 * filled at construction and guarded by a lock. A write by Set or a change to a .config file in
 * the application folder refreshes the section and runs ReloadSettings. ReloadSettings updates
 * only keys the cache already holds and raises SettingsUpdated with the keys whose value changed.
 * The static SynchronizeSettingsWithConfigFile adds missing IUserSettings keys with their declared
 * defaults. Keys added to the file after construction are never tracked, so the sync has to run
 * before a provider is built.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class FileSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Holds one entry per appSettings key seen at construction, and also serves as the lock
        /// object for every cache read and write.
        /// </summary>
        private readonly Dictionary<string, string> _cachedSettings;

        private FileSystemWatcher _fileSystemWatcher;

        public event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        public bool HasSecondaryKeySupport => false;

        public void Reset(string key)
        {
            // Restores a cached key to the value now in the loaded appSettings section; unknown
            // keys are ignored and no event is raised.
            lock (_cachedSettings)
            if (_cachedSettings.ContainsKey(key))
            {
                _cachedSettings[key] = ConfigurationManager.AppSettings[key];
            }
        }

        public void Reset(IEnumerable<string> excludedSettings = null)
        {
            throw new NotSupportedException();
        }

        public FileSettingsProvider()
        {
            _cachedSettings = new Dictionary<string, string>();
            // This snapshot fixes the set of tracked keys, because ReloadSettings never adds new
            // ones.
            foreach (var key in ConfigurationManager.AppSettings.AllKeys)
            {
                _cachedSettings.Add(key, ConfigurationManager.AppSettings[key]);
            }

            InitFileWatch();
        }

        private void InitFileWatch()
        {
            // Watches the application base folder, so a write to any *.config file there, not only
            // this application's own, triggers a reload.
            var watchPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            _fileSystemWatcher = new FileSystemWatcher
            {
                Path = watchPath,
                NotifyFilter = NotifyFilters.LastWrite,
                Filter = "*.config"
            };

            _fileSystemWatcher.Changed += OnFileChanged;
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Turning events off while reloading keeps the several Changed notifications a
                // single save can produce from starting overlapping reloads.
                _fileSystemWatcher.EnableRaisingEvents = false;

                // Allow time for file to be released by the editing application
                Thread.Sleep(100);

                // Drops the cached section so the AppSettings reads below come from disk.
                ConfigurationManager.RefreshSection("appSettings");

                ReloadSettings();
            }
            finally
            {
                _fileSystemWatcher.EnableRaisingEvents = true;
            }
        }

        private void ReloadSettings()
        {
            var updatedSettings = new Dictionary<string, string>();

            lock (_cachedSettings)
            foreach (var key in ConfigurationManager.AppSettings.AllKeys)
            {
                var value = ConfigurationManager.AppSettings[key];

                if (!_cachedSettings.ContainsKey(key))
                {
                    // Added key, ignore this since the app settings file should not have any key that the
                    // service doesn't know about.
                    continue;
                }

                // A key that had no value is filled in quietly and is not reported as updated.
                if (_cachedSettings[key] == null)
                {
                    _cachedSettings[key] = value;
                    continue;
                }

                if (_cachedSettings[key] == value)
                {
                    continue;
                }

                _cachedSettings[key] = value;
                // Only real changes are reported; for example, cached "1" and file "2" adds one
                // entry, while cached "1" and file "1" adds none.
                updatedSettings.Add(key, value);
            }

            // Raised outside the lock and even when nothing changed, in which case the dictionary
            // is empty.
            SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs(updatedSettings));
        }

        public string Get(string key)
        {
            lock (_cachedSettings)
            {
                // Unknown keys give an empty string, but a cached null is returned as it is.
                if (!_cachedSettings.ContainsKey(key))
                {
                    return string.Empty;
                }

                return _cachedSettings[key];
            }
        }

        public IDictionary<string, string> GetByRoot(string rootKey)
        {
            var values = new Dictionary<string, string>();
            lock (_cachedSettings)
            foreach (var setting in _cachedSettings)
            {
                // The prefix match is case-sensitive, so the root "ab" matches "abc" but not
                // "Abc".
                if (!setting.Key.StartsWith(rootKey, StringComparison.InvariantCulture))
                {
                    continue;
                }

                values[setting.Key] = setting.Value;
            }
            return values;
        }

        public void Set(string key, string value)
        {
            // Detaching the handler keeps this write from being treated as an external edit, and
            // the reload below raises the event instead.
            _fileSystemWatcher.Changed -= OnFileChanged;

            var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in the exe's configuration file, because new entries are
            // not created here.
            configFile.AppSettings.Settings[key].Value = value;
            configFile.Save(ConfigurationSaveMode.Modified);

            ConfigurationManager.RefreshSection("appSettings");

            ReloadSettings();

            _fileSystemWatcher.Changed += OnFileChanged;
        }

        public static void SynchronizeSettingsWithConfigFile()
        {
            // Collects the IUserSettings keys under the "GX" root, each paired with reflection
            // info that carries its attributes.
            var settings = SettingsUtils.ListAllPropertyNamesRecursive(typeof(IUserSettings), "GX");

            var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (var setting in settings)
            {
                // Existing entries keep their stored value, so running this again adds nothing
                // new.
                if (configFile.AppSettings.Settings[setting.Key] != null)
                {
                    continue;
                }
                
                // Settings without a SettingAttribute are written with an empty value.
                var settingValue = "";
                var settingAttribute = setting.Value.GetCustomAttribute<SettingAttribute>();
                if (settingAttribute != null)
                {
                    settingValue = settingAttribute.DefaultValue;
                }

                configFile.AppSettings.Settings.Add(setting.Key, settingValue);
            }

            // Saving and then refreshing makes the added keys visible to later AppSettings reads,
            // including the constructor of a provider built afterwards.
            configFile.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
