/*
 * Stores settings as string values under a per-user registry key and watches that key for outside
 * changes. A dotted key such as GX.Touchpad.Speed loses its first segment. The middle segments
 * become nested subkeys under the root, and the last segment is the value name. The root key is
 * opened once and shared by every call, while subkeys are opened per call and disposed afterwards.
 * A background thread re-arms a registry change notification in a loop and forwards each change
 * through a throttled invoker to SettingsUpdated.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Tobii.EyeX.Interaction.Settings.Framework;
using System.Reflection;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Core.Settings
{
    /// <summary>
    /// This class is used to reading and writing settings stored in the Windows registry.
    /// </summary>
    public class RegistrySettingsProvider : DisposableBase, ISettingsProvider
    {
        private const int ErrorSuccess = 0;
        private const char KeySeparator = '.';
        /// <summary>
        /// GetKeyFrom and Reset always discard the first key segment, so this prefix stands for the
        /// root key itself; Upgrade and ResetEmulatedValues list keys starting with it.
        /// </summary>
        private const string StartKey = "GX"; //Must match the toplevel section name in UserSettings.cs

        private string _rootKeyPath;
        /// <summary>
        /// Kept open for the instance's lifetime; methods compare folders against it so that only
        /// per-call subkeys get disposed.
        /// </summary>
        private RegistryKey _rootKey;

        private Thread _registryMonitorThread;
        private AutoResetEvent _threadEvent;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly ThrottledInvoker _delayedSettingsUpdatedHandler;

        public RegistrySettingsProvider(ITimerFactory timerFactory, string rootKeyPath = "SOFTWARE\\Tobii\\EyeX")
        {
            _rootKeyPath = rootKeyPath;
            _rootKey = GetBaseSettingsKey();
            _delayedSettingsUpdatedHandler = new ThrottledInvoker(timerFactory);

            // The root key and the throttled invoker are assigned first because the monitor thread
            // uses both as soon as it starts.
            StartRegistryMonitor();
        }

        /// <summary>
        /// Event which tells when settings has been updated from a different thread.
        /// </summary>
        public event EventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        /// <summary>
        /// Returns a setting value based on a key, or null if the key does not exist.
        /// A '.' (dot) separates settings categories.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Get(string key)
        {
            if (IsDisposed) return null;

            // No subkeys are created here, so a missing folder leaves Folder null and the read
            // returns null.
            var folderKey = GetKeyFrom(key);
            try
            {
                return (string)folderKey.Folder?.GetValue(folderKey.Key);
            }
            finally
            {
                // Only subkeys opened for this call are disposed; the shared root key must stay
                // open.
                if (folderKey.Folder != _rootKey)
                    folderKey.Folder?.Dispose();
            }
        }

        /// <summary>
        /// Stores or overwrites a setting with a new value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Set(string key, string value)
        {
            if (IsDisposed) return;

            RegistryFolderAndKey folderKey = GetKeyFrom(key, true);
            try
            {
                folderKey.Folder.SetValue(folderKey.Key, value);
            }
            finally
            {
                if (folderKey.Folder != _rootKey)
                    folderKey.Folder?.Dispose();
            }
        }

        /// <summary>
        /// Removes one setting and prunes the folders it leaves empty. For GX.A.B.V it deletes
        /// value V from A\B, then deletes B if B has no values or subkeys, then applies the same
        /// test to A. If any folder on the path is missing, the call returns without deleting
        /// anything.
        /// </summary>
        public void Reset(string key)
        {
            if (IsDisposed) return;

            var keyParts = key.Split(KeySeparator).Skip(1).Reverse().ToList();
            string searchedKey = keyParts.First();

            if (keyParts.Count == 1)
            {
                _rootKey.DeleteValue(searchedKey, false);
                return;
            }

            var currentFolderKey = _rootKey;
            // Built from the reversed list, so the outermost folder is on top and is popped first.
            var subKeys = new Stack<string>(keyParts.Skip(1));
            // Keeps each opened folder with its own name, so the deletion pass can walk back up
            // and delete a child by name from its parent.
            var subParentPairs = new Stack<Tuple<RegistryKey, string>>();

            while (subKeys.Any())
            {
                var subKey = subKeys.Pop();
                var newFolder = currentFolderKey.OpenSubKey(subKey, writable: true);
                if (newFolder != null)
                {
                    subParentPairs.Push(new Tuple<RegistryKey, string>(newFolder, subKey));
                    currentFolderKey = newFolder;
                }
                else
                {
                    foreach (var subParentPair in subParentPairs)
                        subParentPair.Item1.Dispose();
                    return;
                }
            }

            if (subParentPairs.Any())
                subParentPairs.Peek().Item1.DeleteValue(searchedKey, false);

            // Pops from the deepest folder upward. Deleting a folder may empty its parent for the
            // next pass, while a kept folder keeps every ancestor non-empty.
            while (subParentPairs.Any())
            {
                var currentPair = subParentPairs.Pop();
                RegistryKey currentKey = currentPair.Item1;
                var currentKeyName = currentPair.Item2;

                // A folder that is not empty is left in place.
                if (!currentKey.GetValueNames().Any() && !currentKey.GetSubKeyNames().Any())
                {
                    var parent = subParentPairs.Count > 0 ? subParentPairs.Peek().Item1 : _rootKey;
                    parent.DeleteSubKey(currentKeyName);
                }
                currentKey.Dispose();
            }
        }

        /// <summary>
        /// Reset all settings to their respective default value.
        /// </summary>
        public void Reset(IEnumerable<string> excludedSettingsKeys = null)
        {
            if (IsDisposed) return;

            // Reads the current values of the excluded keys before the wipe and drops keys that
            // have no stored value; a null argument leaves the list null, so nothing is restored.
            List<KeyValuePair<string, string>> excludedSettings =
                excludedSettingsKeys
                    ?.Select(t => new KeyValuePair<string, string>(t, Get(t)))
                    .Where(t => t.Value != null)
                    .ToList();

            // Removes every value and subkey tree under the root, but keeps the root key itself so
            // the shared handle stays valid.
            foreach (string subkeyName in _rootKey.GetSubKeyNames())
            {
                _rootKey.DeleteSubKeyTree(subkeyName);
            }

            foreach (string valueName in _rootKey.GetValueNames())
            {
                _rootKey.DeleteValue(valueName);
            }

            _rootKey.Flush();

            // Restores through Set, which recreates any nested folders deleted above.
            excludedSettings?.ForEach(t => Set(t.Key, t.Value));
        }

        public bool HasSecondaryKeySupport => false;

        /// <summary>
        /// Pairs the folder holding a setting with the value name inside it. Folder is null when
        /// lookup found a missing subkey and did not create it. It can also be the shared root key,
        /// which callers must not dispose.
        /// </summary>
        private struct RegistryFolderAndKey
        {
            public readonly RegistryKey Folder;
            public readonly string Key;
            public RegistryFolderAndKey(RegistryKey folder, string key)
            {
                Folder = folder;
                Key = key;
            }
        }

        private void LoadFolderValues(RegistryKey folderKey, string folderPath, IDictionary<string, string> values)
        {
            // First add the values
            foreach (var valueName in folderKey.GetValueNames())
            {
                values[folderPath + KeySeparator + valueName] = (string)folderKey.GetValue(valueName);
            }

            // Then recursively add the subfolders and subkeys
            foreach (var subFolderName in folderKey.GetSubKeyNames())
            {
                var subFolderKey = folderKey.OpenSubKey(subFolderName);
                if (subFolderKey != null)
                {
                    using (var keyDisposable = subFolderKey)
                    {
                        LoadFolderValues(subFolderKey, folderPath + KeySeparator + subFolderName, values);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the current-user hive in the 32-bit registry view. The base key is disposed, but
        /// the returned subkey stays open and belongs to the provider until disposal.
        /// </summary>
        private RegistryKey GetBaseSettingsKey()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                RegistryKey newKey = baseKey.CreateSubKey(_rootKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (newKey == null) throw new InvalidOperationException($"Could not open or create registry key {RegistryHive.CurrentUser}\\{_rootKeyPath}.");
                return newKey;
            }
        }

        private RegistryFolderAndKey GetKeyFrom(string key, bool createIfNotExists = false)
        {
            // For GX.A.B.V the list becomes [V, B, A]: V is the value name, and [B, A] is pushed
            // onto a stack so that A is popped first. GX.V gives [V], which resolves to the root.
            // A key with no separator leaves the list empty, and First throws.
            var keyParts = key.Split(KeySeparator).Skip(1).Reverse().ToList();

            return new RegistryFolderAndKey(keyParts.Count == 1
                                ? _rootKey
                                : OpenSubKeyRecursive(_rootKey, new Stack<string>(keyParts.Skip(1)), createIfNotExists),
                            keyParts.First());
        }

        private bool KeyExists(string key)
        {
            return Get(key) != null;
        }

        /// <summary>
        /// Opens one path segment per call, creating it if allowed, and recurses until the stack is
        /// empty. The using block disposes each intermediate key on the way back, so only the
        /// deepest key is returned and the caller owns it. Null means a segment was missing and not
        /// created.
        /// </summary>
        private RegistryKey OpenSubKeyRecursive(RegistryKey fromKey, Stack<string> subKeys, bool createNew = true)
        {
            var subKey = subKeys.Pop();

            var subFolderKey = fromKey.OpenSubKey(subKey, true);
            if (subFolderKey == null && createNew)
                subFolderKey = fromKey.CreateSubKey(subKey);

            if (subFolderKey == null)
                return null;
            if (subKeys.Count != 0)
            {
                using (subFolderKey)
                    return OpenSubKeyRecursive(subFolderKey, subKeys, createNew);
            }
            return subFolderKey;
        }

        [Flags]
        private enum REG_NOTIFY_CHANGE : uint
        {
            NAME = (0x1),
            ATTRIBUTES = (0x2),
            LAST_SET = (0x4),
            SECURITY = (0x8)
        }

        /// <summary>
        /// With asynchronous set, the call returns at once and the event is signalled on the next
        /// change. Each registration reports only once, so the monitor loop must re-register after
        /// every wake-up; zero means success.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(
            SafeHandle hKey,
            [MarshalAs(UnmanagedType.Bool)] bool watchSubtree,
            REG_NOTIFY_CHANGE notifyFilter,
            SafeHandle hEvent,
            [MarshalAs(UnmanagedType.Bool)] bool asynchronous);

        private void StartRegistryMonitor()
        {
            if (_rootKey == null)
            {
                return;
            }

            _threadEvent = new AutoResetEvent(false);
            _cancellationTokenSource = new CancellationTokenSource();
            var cancelationToken = _cancellationTokenSource.Token;

            _registryMonitorThread = new Thread(() =>
            {
                while (!cancelationToken.IsCancellationRequested)
                {
                    if (0 == RegNotifyChangeKeyValue(
                        _rootKey.Handle,
                        true,
                        REG_NOTIFY_CHANGE.LAST_SET | REG_NOTIFY_CHANGE.NAME,
                        _threadEvent.SafeWaitHandle,
                        true))
                    {
                        _threadEvent.WaitOne();
                        // StopRegistryMonitor sets the same event after cancelling, so this check
                        // tells a shutdown wake-up from a real change.
                        if (cancelationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        // Hands OnSettingsUpdated to the throttled invoker with 500 as its delay,
                        // instead of raising the event on this thread.
                        _delayedSettingsUpdatedHandler.Trigger(OnSettingsUpdated, 500);
                    }
                }
            })
            {
                IsBackground = true,
                Name = "Registry monitoring thread"
            };
            _registryMonitorThread.Start();
        }

        private void OnSettingsUpdated()
        {
            // The dictionary is always empty, so handlers learn only that something under the root
            // key changed and have to read the values they need again.
            SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs(new Dictionary<string, string>()));
        }

        /// <summary>
        /// Order matters: cancel first, then wake the thread so it sees the cancellation and exits.
        /// Join it, and only then dispose the token source and event the thread was using.
        /// </summary>
        private void StopRegistryMonitor()
        {
            _cancellationTokenSource?.Cancel();

            _threadEvent?.Set();

            if (_registryMonitorThread != null)
            {
                _registryMonitorThread.Join();
                _registryMonitorThread = null;
            }

            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }

            if (_threadEvent != null)
            {
                _threadEvent.Dispose();
                _threadEvent = null;
            }
        }

        protected override void DisposeManagedResources()
        {
            // The monitor thread passes the root key's handle to the registry API, so it is
            // stopped before the key is closed.
            StopRegistryMonitor();
            if (_rootKey != null)
            {
                _rootKey.Dispose();
                _rootKey = null;
            }
            base.DisposeManagedResources();
        }

        /// <summary>
        /// For each setting listed under IUserSettings, writes the SettingAttribute default, or an
        /// empty string when the attribute is absent. Existing values are kept unless overwriteAll
        /// is true.
        /// </summary>
        public void Upgrade(bool overwriteAll = false)
        {
            if (IsDisposed) return;

            foreach (KeyValuePair<string, PropertyInfo> pair in SettingsUtils.ListAllPropertyNamesRecursive(typeof(IUserSettings), StartKey))
            {
                string value = string.Empty;
                SettingAttribute setting = pair.Value.GetCustomAttribute<SettingAttribute>();

                if (setting != null)
                {
                    value = setting.DefaultValue;
                }

                if (overwriteAll || !KeyExists(pair.Key))
                {
                    Set(pair.Key, value);
                }
            }
        }

        /// <summary>
        /// Works like Upgrade, but over IExtendedSettings and only for properties whose
        /// SettingAttribute marks them as emulated values.
        /// </summary>
        public void ResetEmulatedValues(bool overwriteAll = false)
        {
            if (IsDisposed) return;

            foreach (KeyValuePair<string, PropertyInfo> pair in SettingsUtils.ListAllPropertyNamesRecursive(typeof(IExtendedSettings), StartKey))
            {
                SettingAttribute setting = pair.Value.GetCustomAttribute<SettingAttribute>();

                if (setting != null && setting.IsEmulatedValue)
                {
                    string value = setting.DefaultValue;

                    if (overwriteAll || !KeyExists(pair.Key))
                    {
                        Set(pair.Key, value);
                    }
                }
            }
        }
    }
}
