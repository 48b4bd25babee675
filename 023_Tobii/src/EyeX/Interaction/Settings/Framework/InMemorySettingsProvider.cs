/*
 * Keeps settings as strings in a per-instance dictionary that lives only as long as the object.
 * Get returns null for unknown keys. Set overwrites any earlier value and raises SettingsUpdated
 * with a one-entry dictionary. Both Reset overloads remove entries without raising the event. The
 * members are virtual, so subclasses can change this behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class InMemorySettingsProvider : ISettingsProvider
    {
        private readonly Dictionary<string, string> _store = new Dictionary<string, string>();

        public event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        public virtual bool HasSecondaryKeySupport
        {
            get { return true; }
        }

        public virtual string Get(string key)
        {
            if (!_store.ContainsKey(key))
            {
                return null;
            }
            return _store[key];
        }

        public virtual void Set(string key, string value)
        {
            _store[key] = value;
            OnSettingsUpdated(key, value);
        }

        public virtual void Reset(string key)
        {
            _store.Remove(key);
        }

        public virtual void Reset(IEnumerable<string> excludedSettingsKeys = null)
        {
            // A null or empty exclusion list clears every entry.
            if (excludedSettingsKeys == null || !excludedSettingsKeys.Any())
            {
                _store.Clear();
                return;
            }

            // The keys are copied to a list first because removing entries while enumerating the
            // live Keys collection would throw.
            foreach (var key in _store.Keys.ToList())
            {
                // Exclusions match by prefix: excluding "GX.A" keeps "GX.A.B" and also "GX.AB",
                // but removes "GX.B".
                if (excludedSettingsKeys.All(s => !key.StartsWith(s, StringComparison.InvariantCulture)))
                {
                    _store.Remove(key);
                }
            }
        }

        private async Task OnSettingsUpdated(string key, string value)
        {
            // With no subscribers, no notification is raised.
            var handler = SettingsUpdated;
            if (handler != null)
            {
                await handler(this, new SettingsUpdatedEventArgs(new Dictionary<string, string> {{key, value}}));
            }
        }
    }
}
