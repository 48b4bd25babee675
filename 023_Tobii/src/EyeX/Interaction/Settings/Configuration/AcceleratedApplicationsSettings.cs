/*
 * Keeps an in-memory list of accelerated applications in step with user settings stored under the
 * "EyeX.Applications" root, where each application is three keys named by its id in 32-digit hex
 * form: Name, Icon and Enabled. The constructor excludes that root from resets, subscribes to
 * settings updates and loads the list. The public add, update, remove, enable and disable calls
 * change the list, write or reset the matching keys, then raise Added, Changed or Removed. When
 * settings change from elsewhere, the handler reloads everything and diffs it against the list to
 * raise the same events. One lock guards the list and the _updating flag, and event handlers run
 * while it is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class AcceleratedApplicationsSettings : DisposableBase, IAcceleratedApplicationsSettings
    {
        /// <summary>
        /// The "N" format writes a Guid as 32 hex digits with no hyphens or braces, which is why
        /// IdStringLength is 32; both are used to build keys and to parse ids back out of them.
        /// </summary>
        private const string IdStringFormat = "N";
        private const int IdStringLength = 32;
        public static readonly Guid ChromeApplicationId = new Guid("AF50F91547FF49C3A5688E9EAAE41AB5");

        /// <summary>
        /// Every per-application key sits under this root, as in "EyeX.Applications.&lt;32 hex
        /// digits&gt;.Name"; TryGetIdFromSeetingKey uses its length plus one separator to find
        /// where the id starts.
        /// </summary>
        private const string SettingsRootKey          = "EyeX.Applications";
        private const string SettingsKeyNameFormat    = "EyeX.Applications.{0}.Name";
        private const string SettingsKeyIconFormat    = "EyeX.Applications.{0}.Icon";
        private const string SettingsKeyEnabledFormat = "EyeX.Applications.{0}.Enabled";

        private readonly IUserSettings            _userSettings;
        private readonly object                   _lock;
        /// <summary>
        /// Shared by all members and read or written only under _lock.
        /// </summary>
        private readonly IList<AcceleratedApplication> _aplications;
        /// <summary>
        /// Set while this class writes settings, so UserSettingsOnSettingsUpdated skips reloading
        /// in response to its own writes; C# locks are re-entrant, so a handler run on the same
        /// thread during a write gets past the lock and sees the flag.
        /// </summary>
        private          bool                     _updating;

        public AcceleratedApplicationsSettings(IUserSettings userSettings)
        {
            _lock                =  new object();
            _aplications         =  new List<AcceleratedApplication>();
            _updating            =  false;
            _userSettings        =  userSettings;
            // The registry provider's Reset skips any subkey whose dotted key starts with an
            // excluded string, so stored applications survive a reset that passes exclusions.
            _userSettings.ExcludeSettingFromReset(SettingsRootKey);
            // The handler takes the same lock, so if it runs on another thread it waits for the
            // load below to finish before diffing.
            _userSettings.SettingsUpdated += UserSettingsOnSettingsUpdated;

            lock (_lock)
            {
                // Replaces the empty list created above with the one read from settings.
                _aplications = LoadAcceleratedApplications();
            }
        }

        public IEnumerable<AcceleratedApplication> Applications
        {
            get
            {
                // Callers can enumerate the copy without holding the lock, but its items are the
                // same AcceleratedApplication objects this class later mutates in place.
                lock (_lock)
                {
                    // Returns a snapshot copy of the list taken under the lock.
                    return _aplications.ToList();
                }
            }
        }

        /// <summary>
        /// Each event starts with an empty delegate so the On* helpers can invoke it without a null
        /// check.
        /// </summary>
        public event EventHandler<AcceleratedApplicationsSettingsEventArgs> Changed = (a, e) => { };
        public event EventHandler<AcceleratedApplicationsSettingsEventArgs> Added   = (a, e) => { };
        public event EventHandler<AcceleratedApplicationsSettingsEventArgs> Removed = (a, e) => { };
   
        /// <summary>
        /// Matches by id: an unknown id creates an entry with null name or icon stored as empty,
        /// while a known id gets the new name and icon but keeps its current Enabled value. For
        /// example, calling with an existing id and enabled false leaves an enabled entry enabled.
        /// All three keys are then written and Added or Changed is raised.
        /// </summary>
        public AcceleratedApplication AddOrUpdateAcceleratedApplication(Guid id, string name, string icon, bool enabled = true)
        {
            lock (_lock)
            {
                _updating = true;
                try
                {
                    // See if the object already exists
                    var existingAcceleratedApplication = _aplications.FirstOrDefault(a => a.Id.Equals(id));
                    var newApplicationAdded = false;
                    if (existingAcceleratedApplication == null)
                    {
                        existingAcceleratedApplication = new AcceleratedApplication(id, name ?? string.Empty, icon ?? string.Empty, enabled);
                        _aplications.Add(existingAcceleratedApplication);
                        newApplicationAdded            = true;
                    }
                    else
                    {
                        existingAcceleratedApplication.Name = name ?? string.Empty;
                        existingAcceleratedApplication.Icon = icon ?? string.Empty;
                    }

                    // All three keys are rewritten even on update, so a partly stored entry
                    // becomes complete; bool.ToString stores "True" or "False", which
                    // Convert.ToBoolean reads back when loading.
                    _userSettings.SetSetting(GetNameSettingKey(id), existingAcceleratedApplication.Name);
                    _userSettings.SetSetting(GetIconSettingKey(id), existingAcceleratedApplication.Icon);
                    _userSettings.SetSetting(GetEnabledSettingKey(id), existingAcceleratedApplication.Enabled.ToString());

                    // Raised after the settings are written and while the lock is still held.
                    if (newApplicationAdded)
                    {
                        OnAdded(existingAcceleratedApplication);
                    }
                    else
                    {
                        OnChanged(existingAcceleratedApplication);
                    }

                    return existingAcceleratedApplication;
                }
                finally
                {
                    _updating = false;
                }
            }
        }

        /// <summary>
        /// An unknown id is ignored with no event; otherwise the entry leaves the list, its three
        /// keys are reset and Removed is raised.
        /// </summary>
        public void RemoveAcceleratedApplication(Guid id)
        {
            lock (_lock)
            {
                _updating = true;
                try
                {
                    // See if the object exist else we are done
                    var existingAcceleratedApplication = _aplications.FirstOrDefault(a => a.Id.Equals(id));
                    if (existingAcceleratedApplication != null)
                    {
                        _aplications.Remove(existingAcceleratedApplication);
                        // Each key is reset separately; in the registry provider this deletes the
                        // value and then any folder left with no values or subfolders.
                        _userSettings.Reset(GetNameSettingKey(id));
                        _userSettings.Reset(GetIconSettingKey(id));
                        _userSettings.Reset(GetEnabledSettingKey(id));
                        OnRemoved(existingAcceleratedApplication);
                    }
                }
                finally
                {
                    _updating = false;
                }
            }
        }

        public void EnableAcceleratedApplication(Guid id)
        {
            ChangeEnabledState(id, true);
        }

        public void DisableAcceleratedApplication(Guid id)
        {
            ChangeEnabledState(id, false);
        }

        /// <summary>
        /// Unsubscribing stops the user settings from holding this instance through the handler.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _userSettings.SettingsUpdated -= UserSettingsOnSettingsUpdated;
            base.DisposeManagedResources();
        }

        private static string GetEnabledSettingKey(Guid id)
        {
            return string.Format(SettingsKeyEnabledFormat, id.ToString(IdStringFormat));
        }

        private static string GetNameSettingKey(Guid id)
        {
            return string.Format(SettingsKeyNameFormat, id.ToString(IdStringFormat));
        }

        private static string GetIconSettingKey(Guid id)
        {
            return string.Format(SettingsKeyIconFormat, id.ToString(IdStringFormat));
        }

        /// <summary>
        /// Shared by Enable and Disable; an unknown id does nothing. Only the Enabled key is
        /// written, and Changed is raised even when the value was already the requested one.
        /// </summary>
        private void ChangeEnabledState(Guid id, bool enabled)
        {
            lock (_lock)
            {
                _updating = true;
                try
                {
                    // See if the object exist else we are done
                    var existingAcceleratedApplication = _aplications.FirstOrDefault(a => a.Id.Equals(id));
                    if (existingAcceleratedApplication != null)
                    {
                        existingAcceleratedApplication.Enabled = enabled;
                        _userSettings.SetSetting(GetEnabledSettingKey(id), existingAcceleratedApplication.Enabled.ToString());
                        OnChanged(existingAcceleratedApplication);
                    }
                }
                finally
                {
                    _updating = false;
                }

            }
        }

        /// <summary>
        /// Reloads all applications and diffs them against the list: entries present in both are
        /// compared and, if different, the fields are copied onto the existing object so references
        /// held by callers stay valid; loaded entries not in the list are added; listed entries not
        /// loaded are removed.
        /// </summary>
        private void UserSettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            lock (_lock)
            {
                // Skips changes caused by this class's own writes.
                if (_updating)
                {
                    return;
                }

                var                       acceleratedApplications = LoadAcceleratedApplications();
                var applicationsToRemove           = new List<AcceleratedApplication>();
                foreach (var app in _aplications)
                {
                    var acceleratedApplicationMaybeChanged = acceleratedApplications.FirstOrDefault(a => a.Id.Equals(app.Id));
                    if (acceleratedApplicationMaybeChanged != null)
                    {
                        // Matched entries are taken out of the loaded list so that, after the
                        // loop, it holds only new applications.
                        acceleratedApplications.Remove(acceleratedApplicationMaybeChanged);
                        // Name is compared case-sensitively and Icon ignoring case, so an icon
                        // that differs only in case raises no Changed and keeps its old casing.
                        if (app.Enabled != acceleratedApplicationMaybeChanged.Enabled ||
                            !string.Equals(app.Name, acceleratedApplicationMaybeChanged.Name, StringComparison.CurrentCulture) || 
                            !string.Equals(app.Icon, acceleratedApplicationMaybeChanged.Icon, StringComparison.CurrentCultureIgnoreCase))
                        {
                            app.Enabled = acceleratedApplicationMaybeChanged.Enabled;
                            app.Name    = acceleratedApplicationMaybeChanged.Name;
                            app.Icon    = acceleratedApplicationMaybeChanged.Icon;
                            OnChanged(app);
                        }
                    }
                    else
                    {
                        applicationsToRemove.Add(app);
                    }
                }
                
                foreach (var newApp in acceleratedApplications)
                {
                    _aplications.Add(newApp);
                    OnAdded(newApp);
                }

                // Removal waits until after the loop because changing _aplications during its
                // foreach would throw InvalidOperationException.
                foreach (var removedApp in applicationsToRemove)
                {
                    _aplications.Remove(removedApp);
                    OnRemoved(removedApp);
                }
            }
        }

        /// <summary>
        /// Reads the id that follows the root and a dot. The root "EyeX.Applications" is 17
        /// characters, so a key must be at least 17 + 1 + 32 + 1 = 51 long, and the id is the 32
        /// characters from index 18. Returns false if the key is too short or those characters are
        /// not 32 hex digits.
        /// </summary>
        private static bool TryGetIdFromSeetingKey(string settingKey, out Guid id)
        {
            id = Guid.Empty;
            // Keeps Substring from throwing on short keys such as a value stored directly under
            // the root.
            if (settingKey.Length < SettingsRootKey.Length + 1 + IdStringLength + 1)
            {
                return false;
            }
            return Guid.TryParseExact(settingKey.Substring(SettingsRootKey.Length + 1, IdStringLength), IdStringFormat, out id);
        }

        private string GetValueOrDefault(IDictionary<string, string> values, string key, string defaultValue)
        {
            string value;
            if (values.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Consumes a flat key-to-value dictionary of everything under the root: it takes any
        /// remaining key, parses its id, builds an application from that id's three keys (missing
        /// name or icon become empty, missing Enabled becomes "True"), then removes those keys so
        /// each id is handled once. Keys without a valid id are dropped. A stored Enabled text
        /// other than true or false, in any case, makes Convert.ToBoolean throw FormatException.
        /// </summary>
        private IList<AcceleratedApplication> LoadAcceleratedApplications()
        {
            var result = new List<AcceleratedApplication>();
            var settings = _userSettings.GetSettings(SettingsRootKey);
            while (!settings.Keys.IsEmpty())
            {
                var key = settings.Keys.First();
                Guid id;
                if (TryGetIdFromSeetingKey(key, out id))
                {
                    var enabledKey    = GetEnabledSettingKey(id);
                    var nameKey       = GetNameSettingKey(id);
                    var iconKey       = GetIconSettingKey(id);
                    var acceleratedApplication = new AcceleratedApplication(id, GetValueOrDefault(settings, nameKey, string.Empty), GetValueOrDefault(settings, iconKey, string.Empty), Convert.ToBoolean(GetValueOrDefault(settings, enabledKey, "True")));
                    result.Add(acceleratedApplication);
                    settings.Remove(enabledKey);
                    settings.Remove(nameKey);
                    settings.Remove(iconKey);
                    // The picked key is removed too, so a key with a valid id that is none of the
                    // three cannot keep the loop running forever.
                    settings.Remove(key);
                }
                else
                {
                    settings.Remove(key);
                }
            }
            return result;
        }

        private void OnChanged(AcceleratedApplication acceleratedApplication)
        {
            Changed(this, new AcceleratedApplicationsSettingsEventArgs(acceleratedApplication));
        }

        private void OnAdded(AcceleratedApplication acceleratedApplication)
        {
            Added(this, new AcceleratedApplicationsSettingsEventArgs(acceleratedApplication));
        }

        private void OnRemoved(AcceleratedApplication acceleratedApplication)
        {
            Removed(this, new AcceleratedApplicationsSettingsEventArgs(acceleratedApplication));
        }
    }
}
