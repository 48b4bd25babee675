/*
 * Stores settings as user-scoped string properties of ApplicationSettingsBase, saved in the
 * per-user configuration file. SynchronizeSettingsWithConfigFile registers one property per
 * IUserSettings key and captures the provider and user-scope attribute set that CreateSetting
 * gives every property it adds, so it has to run before Set creates new keys. InitFileWatch
 * watches user.config, and an external edit reloads all values and raises SettingsUpdated for
 * every key. Set reports only the key it wrote. One lock serializes property access between
 * callers and the watcher's thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class UserSettingsProvider : ApplicationSettingsBase, ISettingsProvider
    {
        public event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        public bool HasSecondaryKeySupport => false;

        private FileSystemWatcher _fileSystemWatcher;

        /// <summary>
        /// Guards the property values against the watcher's reload, which runs on a worker thread.
        /// </summary>
        private readonly object _settingsLock = new object();

        /// <summary>
        /// The only property declared in code, which gives the base class a user-scoped property
        /// and so a provider entry that SynchronizeSettingsWithConfigFile looks up by name.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Dummy")]
        // ReSharper disable once InconsistentNaming
        public string Dummy
        {
            get { return (string)this["Dummy"]; }
            set { this["Dummy"] = value; }
        }

        /// <summary>
        /// Both fields stay null until SynchronizeSettingsWithConfigFile assigns them.
        /// </summary>
        private SettingsProvider _localFileSettingsProvider;
        private SettingsAttributeDictionary _settingsAttributeDictionaryWithUserScopedAttribute;

        /// <summary>
        /// Gets <see cref="ISettingsProvider.Get"/>
        /// </summary>
        public new string Get(string key)
        {
            // Reading an unregistered key makes the indexer throw
            // SettingsPropertyNotFoundException, which is turned into an empty string.
            try
            {
                lock (_settingsLock)
                {
                    return (string)this[key];
                }
            }
            catch (SettingsPropertyNotFoundException)
            {
            }

            return string.Empty;
        }

        public IDictionary<string, string> GetByRoot(string rootKey)
        {
            var root = new Dictionary<string, string>();

            // Each matching value is read through Get, so each read takes the lock, and the prefix
            // match is case-sensitive.
            foreach (SettingsProperty sp in Properties)
            {
                if (!sp.Name.StartsWith(rootKey, StringComparison.InvariantCulture))
                {
                    continue;
                }

                root[sp.Name] = Get(sp.Name);
            }

            return root;
        }

        public void InitFileWatch()
        {
            // The per-user roaming-and-local configuration is opened only to learn where
            // user.config lives.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            var watchPath = config.FilePath.Substring(0, config.FilePath.LastIndexOf("\\", StringComparison.Ordinal));

            // The folder may not exist before the first save, and the watcher needs an existing
            // path.
            if (!Directory.Exists(watchPath))
            {
                Directory.CreateDirectory(watchPath);
            }

            _fileSystemWatcher = new FileSystemWatcher
            {
                Path = watchPath,
                NotifyFilter = NotifyFilters.LastWrite,
                Filter = "user.config"
            };

            _fileSystemWatcher.Changed += OnFileChanged;
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        public void Reset(string key)
        {
            // ReSharper disable once ReplaceWithSingleCallToFirstOrDefault
            SettingsProperty sp = this.Properties.OfType<SettingsProperty>().Where(p => p.Name.Equals(key)).FirstOrDefault();
            // Needs a registered property for the key, and the default then goes through Set, so
            // it is saved and reported like any other write.
            Set(key, (string)sp.DefaultValue);
        }

        public void Reset(IEnumerable<string> excludedSettings = null)
        {
            lock (_settingsLock)
            {
                // With no exclusions, everything is reset through the base class, and no
                // SettingsUpdated is raised on this path.
                if (excludedSettings == null || !excludedSettings.Any())
                {
                    base.Reset();
                    // Each property then gets a value object that holds its default.
                    foreach (SettingsProperty sp in Properties)
                    {
                        SettingsPropertyValue spv = new SettingsPropertyValue(sp)
                        {
                            PropertyValue = sp.DefaultValue
                        };
                        this.PropertyValues.Add(spv);
                    }
                }
                else
                {
                    foreach (SettingsProperty sp in Properties)
                    {
                        var key = sp.Name;
                        // A setting survives only if its name starts with an excluded prefix; for
                        // example, excluding "GX.A" keeps "GX.A.B" but resets "GX.C". Set takes
                        // the same lock again, which Monitor allows, and raises one event per
                        // reset key.
                        if (excludedSettings.All(s => !key.StartsWith(s, StringComparison.InvariantCulture)))
                        {
                            Set(sp.Name, (string)sp.DefaultValue);
                        }
                    }
                }

                Save();
            }
        }

        public void Set(string key, string value)
        {
            lock (_settingsLock)
            {
                try
                {
                    // Writing to an unregistered key registers it as a new user-scoped property
                    // whose default is this value.
                    this[key] = value;
                }
                catch (SettingsPropertyNotFoundException)
                {
                    CreateSetting(key, value);
                }

                try
                {
                    // Save failures are swallowed, so the in-memory value and the event go through
                    // even if the file was not written.
                    Save();
                }
                catch (Exception)
                {
                    // ignore issues with writing to cfg file in program files, should not happen
                    // anymore, but just to be safe.
                }
            }

            // Raised outside the lock with only this key, whether or not the value actually
            // changed.
            SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs(new Dictionary<string, string> { { key, value }}));
        }

        public void SynchronizeSettingsWithConfigFile()
        {
            // The file provider is kept so properties created later persist through the same
            // store.
            _localFileSettingsProvider = Providers["LocalFileSettingsProvider"];

            // We need this scoped setting attribute when creating settings, generating this every time is a bit
            // of a hack, but hopefully it works.
            var userScopedSettingAttribute = new UserScopedSettingAttribute();
            _settingsAttributeDictionaryWithUserScopedAttribute = new SettingsAttributeDictionary();
            _settingsAttributeDictionaryWithUserScopedAttribute.Add(userScopedSettingAttribute.TypeId, userScopedSettingAttribute);

            // Registers each IUserSettings key under "GX" with its SettingAttribute default, or an
            // empty string when the attribute is absent.
            foreach (var setting in SettingsUtils.ListAllPropertyNamesRecursive(typeof(IUserSettings), "GX"))
            {
                var value = "";
                var settingAttribute = setting.Value.GetCustomAttribute<SettingAttribute>();
                if (settingAttribute != null)
                {
                    value = settingAttribute.DefaultValue;
                }

                CreateSetting(setting.Key, value);
            }

            Save();
        }

        private void CreateSetting(string key, string defaultValue)
        {
            // Each created setting is a string that is not read-only, stored by the local file
            // provider and serialized as text; the last two flags make deserialize and serialize
            // errors throw.
            var setting = new SettingsProperty(key,
                                               typeof(string),
                                               _localFileSettingsProvider,
                                               false,
                                               defaultValue,
                                               SettingsSerializeAs.String,
                                               _settingsAttributeDictionaryWithUserScopedAttribute,
                                               true,
                                               true);

            Properties.Add(setting);
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                _fileSystemWatcher.EnableRaisingEvents = false;

                // Allow time for file to be released by the editing application
                Thread.Sleep(100);

                IDictionary<string, string> settings;
                lock (_settingsLock)
                {
                    // Reload drops the loaded values so the reads below come from the edited file,
                    // and building the snapshot inside the lock keeps it consistent with that
                    // reload.
                    Reload();

                    settings = Properties.Cast<SettingsProperty>().ToDictionary(property => property.Name, property => Get(property.Name));
                }

                // Call the update event for all keys.
                SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs(settings));
            }
            finally
            {
                // Re-enabled in finally so a failed reload does not stop the watching.
                _fileSystemWatcher.EnableRaisingEvents = true;
            }
        }
    }
}
