/*
 * Stores settings as string values under one key in the 32-bit view of the current user's registry
 * hive, mapping each dotted setting key to nested subkeys and a value name. Get, Set and the Reset
 * overloads walk those subkeys, disposing the ones they open, while the root key stays open for
 * the object's lifetime. A background thread started by the constructor waits for change
 * notifications on the root key and its subtree, then raises SettingsUpdated through a throttled
 * invoker, serialized by a semaphore. Disposal stops that thread before the root key is released,
 * and afterwards the public operations return early.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Timing;

using Microsoft.VisualStudio.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Foundation.Settings
{
    public class RegistrySettingsProvider : DisposableBase, ISettingsProvider
    {
        /// <summary>
        /// This is the Win32 success status. Any other result from RegNotifyChangeKeyValue skips
        /// the wait, and the loop registers again.
        /// </summary>
        private const int ErrorSuccess = 0;
        /// <summary>
        /// Separates the segments of a setting key. The first segment is always dropped, the middle
        /// ones name nested subkeys and the last one names the value, so "GX.Pointers.Speed" means
        /// value Speed in subkey Pointers of the root key.
        /// </summary>
        private const char KeySeparator = '.';
        /// <summary>
        /// Prefix handed to the property-name listing in Upgrade and ResetEmulatedValues. It
        /// becomes the first key segment, which the key split discards.
        /// </summary>
        private const string StartKey = "GX";

        /// <summary>
        /// Win32 filter flags. The monitor uses NAME, for subkeys added or deleted, and LAST_SET,
        /// for value changes.
        /// </summary>
        [Flags]
        private enum REG_NOTIFY_CHANGE : uint
        {
            NAME = 0x1,
            ATTRIBUTES = 0x2,
            LAST_SET = 0x4,
            SECURITY = 0x8
        }

        /// <summary>
        /// Arms a one-time change notification on a key. With asynchronous set to true it returns
        /// at once and signals hEvent on the next change, so it has to be called again after every
        /// signal.
        /// </summary>
        [DllImport("Advapi32.dll")]
        static extern int RegNotifyChangeKeyValue(
            SafeHandle hKey,
            [MarshalAs(UnmanagedType.Bool)]
            bool watchSubtree,
            REG_NOTIFY_CHANGE notifyFilter,
            SafeHandle hEvent,
            [MarshalAs(UnmanagedType.Bool)]
            bool asynchronous);

        private readonly string _rootKeyPath;
        /// <summary>
        /// The monitor thread, its wake-up event and its cancellation source are created together
        /// in StartRegistryMonitor and torn down together in StopRegistryMonitor.
        /// </summary>
        private Thread _registryMonitorThread;
        private AutoResetEvent _threadEvent;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Collapses a burst of change notifications into one delayed OnSettingsUpdated call,
        /// triggered with 500 ms on each notification.
        /// </summary>
        private readonly ThrottledInvoker _delayedSettingsUpdatedHandler;
        /// <summary>
        /// Single-slot semaphore, so SettingsUpdated handlers run one invocation at a time even
        /// when throttled calls overlap.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Opened once, writable over the whole subtree. It is the parent for every lookup and the
        /// key the monitor watches. Get and Set compare against it so they never dispose it.
        /// </summary>
        private RegistryKey _rootKey;

        public RegistrySettingsProvider(ITimerFactory timerFactory, string rootKeyPath = @"SOFTWARE\Tobii\EyeX")
        {
            _rootKeyPath = rootKeyPath;
            // The root key must exist before StartRegistryMonitor runs, because that method starts
            // no thread when the key is null.
            _rootKey = GetBaseSettingsKey();

            _delayedSettingsUpdatedHandler = new ThrottledInvoker(timerFactory);
            StartRegistryMonitor();
        }

        /// <summary>
        /// Event is raised whenever a value in the monitored registry key changes, e.g. someone directly writes to one or more registry values
        /// </summary>
        public event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        /// <summary>
        /// Returns the stored string, or null when the provider is disposed or the path or value is
        /// missing. For "GX.A.B", subkey A is opened without being created. If A is absent, Folder
        /// is null and the null-conditional calls yield null.
        /// </summary>
        public string Get(string key)
        {
            if (IsDisposed)
            {
                return null;
            }

            RegistryFolderAndKey folder = GetKeyFrom(key);
            var value = (string) folder.Folder?.GetValue(folder.Key);
            // Only subkeys opened by GetKeyFrom belong to this call; the shared root key must stay
            // open.
            if (folder.Folder != _rootKey)
            {
                folder.Folder?.Dispose();
            }

            return value;
        }

        /// <summary>
        /// Creates any missing subkeys along the path first, then writes the value as a string.
        /// </summary>
        public void Set(string key, string value)
        {
            if (IsDisposed)
            {
                return;
            }

            RegistryFolderAndKey folder = GetKeyFrom(key, true);
            folder.Folder.SetValue(folder.Key, value);
            if (folder.Folder != _rootKey)
            {
                folder.Folder.Dispose();
            }
        }

        /// <summary>
        /// Deletes one value, then removes each folder on its path that has become empty, deepest
        /// first. For "GX.A.B.C", the walk opens A and then B, deletes value C in B, deletes B from
        /// A if B is empty, then deletes A from the root if A is empty. If a folder on the path is
        /// missing there is nothing to delete, so the keys opened so far are disposed and the
        /// method returns.
        /// </summary>
        public void Reset(string key)
        {
            if (IsDisposed)
            {
                return;
            }

            // After the first segment is dropped and the list reversed, the value name comes first
            // and the folders follow from innermost to outermost.
            var keys = key.Split(KeySeparator).Skip(1).Reverse().ToList(); // Reverse to start at the back.
            string subKey = keys.First();
            if (keys.Count == 1)
            {
                // A key with one remaining segment names a value directly in the root. Passing
                // false means a missing value is not an error.
                _rootKey.DeleteValue(subKey, false);
            }
            else
            {
                RegistryKey currentFolder = _rootKey;
                // Building the stack from the reversed folder list puts the outermost folder on
                // top, so pops go from the root downward.
                Stack<string> remainingKeys = new Stack<string>(keys.Skip(1));
                // Keeps each opened folder with its name, so the cleanup pass can reach both the
                // folder and its parent.
                Stack<Tuple<RegistryKey, string>> recursiveKeys = new Stack<Tuple<RegistryKey, string>>();

                while (remainingKeys.Any())
                {
                    string folderName = remainingKeys.Pop();
                    RegistryKey folder = currentFolder.OpenSubKey(folderName, true);
                    if (folder != null)
                    {
                        recursiveKeys.Push(new Tuple<RegistryKey, string>(folder, folderName));
                        currentFolder = folder;
                    }
                    else
                    {
                        // Dispose of all pushed keys and leave function
                        foreach (Tuple<RegistryKey, string> k in recursiveKeys)
                        {
                            k.Item1.Dispose();
                        }

                        return;
                    }
                }

                if (recursiveKeys.Any()) // Delete the value in the parent folder
                {
                    recursiveKeys.Peek().Item1.DeleteValue(subKey, false);
                }

                while (recursiveKeys.Any()) // Empty the stack and delete each folder potentially
                {
                    Tuple<RegistryKey, string> poppedKey = recursiveKeys.Pop();
                    RegistryKey folderKey = poppedKey.Item1;
                    string folderKeyName = poppedKey.Item2;
                    if (GetValueNames(folderKey).Any() || GetSubKeyNames(folderKey).Any()) // If the folder has something in it don't delete it
                    {
                        folderKey.Dispose();
                        continue;
                    }

                    // After the pop, the entry now on top is the parent. When the stack is empty,
                    // the folder hangs directly off the root key.
                    RegistryKey parentKey = recursiveKeys.Count > 0 ? recursiveKeys.Peek().Item1 : _rootKey;
                    parentKey.DeleteSubKey(folderKeyName);
                    folderKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears everything under the root key except the listed settings. Excluded keys are read
        /// first with Get, and keys with no stored value are dropped. After all subkey trees and
        /// root values are deleted and flushed, the kept pairs are written back with Set, which
        /// recreates their folders. A null list clears everything.
        /// </summary>
        public void Reset(IEnumerable<string> excludedSettingsKeys = null)
        {
            if (IsDisposed)
            {
                return;
            }

            //store excluded values before clearing all values
            var excludedKeyValues = excludedSettingsKeys?
                .Select(t => new { Key = t, Value = Get(t) })
                .Where(t => t.Value != null)
                .ToList();

            foreach (string subKey in GetSubKeyNames(_rootKey))
            {
                _rootKey.DeleteSubKeyTree(subKey);
            }
            foreach (string value in GetValueNames(_rootKey))
            {
                _rootKey.DeleteValue(value);
            }
            _rootKey.Flush();

            //restore excluded values
            excludedKeyValues?.ForEach(t => Set(t.Key, t.Value));
        }

        public bool HasSecondaryKeySupport => false;

        /// <summary>
        /// Writes defaults for each name listed from IUserSettings, using the SettingAttribute
        /// default or an empty string when there is no attribute. Without overwriteAll, only keys
        /// where Get returns null are written, so existing values survive.
        /// </summary>
        public void Upgrade(bool overwriteAll = false)
        {
            if (IsDisposed)
            {
                return;
            }
            
            foreach (var pair in SettingsUtils.ListAllPropertyNamesRecursive(typeof(IUserSettings), StartKey))
            {
                string defaultValue = string.Empty;
                var attribute = pair.Value.GetCustomAttribute<SettingAttribute>();
                if (attribute != null)
                {
                    defaultValue = attribute.DefaultValue;
                }

                if (overwriteAll || !KeyExists(pair.Key))
                {
                    Set(pair.Key, defaultValue);
                }
            } 
        }

        /// <summary>
        /// Follows the same pattern as Upgrade over the names listed for IExtendedSettings. Only
        /// properties whose SettingAttribute has IsEmulatedValue set are written; properties
        /// without the attribute are skipped.
        /// </summary>
        public void ResetEmulatedValues(bool overwriteAll = false)
        {
            if (IsDisposed)
            {
                return;
            }
            
            foreach (var pair in SettingsUtils.ListAllPropertyNamesRecursive(typeof(IExtendedSettings), StartKey))
            {
                var attribute = pair.Value.GetCustomAttribute<SettingAttribute>();
                if (attribute == null || !attribute.IsEmulatedValue)
                {
                    continue;
                }

                string defaultValue = attribute.DefaultValue;

                if (overwriteAll || !KeyExists(pair.Key))
                {
                    Set(pair.Key, defaultValue);
                }
            }
        }

        /// <summary>
        /// The monitor thread passes the root key's handle to the native call, so the thread is
        /// stopped and joined before the key is disposed.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            StopRegistryMonitor();
            if (_rootKey != null)
            {
                _rootKey.Dispose();
                _rootKey = null;
            }

            base.DisposeManagedResources();
        }

        /// <summary>
        /// Copies each value of the folder into the dictionary under its dotted path, then recurses
        /// into each subkey with that subkey's name appended. For folderPath "GX", value Speed in
        /// subkey Pointers lands at "GX.Pointers.Speed". Subkeys that fail to open are skipped.
        /// </summary>
        private void LoadFolderValues(RegistryKey folderKey, string folderPath, IDictionary<string, string> values)
        {
            foreach (string name in GetValueNames(folderKey))
            {
                values[folderPath + KeySeparator + name] = (string) folderKey.GetValue(name);
            }
            foreach (string subKey in GetSubKeyNames(folderKey))
            {
                RegistryKey subRegistryKey = folderKey.OpenSubKey(subKey);
                if (subRegistryKey == null)
                {
                    continue;
                }

                using (subRegistryKey)
                {
                    LoadFolderValues(subRegistryKey, folderPath + KeySeparator + subKey, values);
                }
            }
        }

        /// <summary>
        /// Opens or creates the configured path in the 32-bit view of HKEY_CURRENT_USER. The hive
        /// key is disposed on return, while the returned subkey stays open.
        /// </summary>
        private RegistryKey GetBaseSettingsKey()
        {
            using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                RegistryKey regKey = rootKey.CreateSubKey(_rootKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (regKey == null)
                {
                    throw new InvalidOperationException($"Could not open or create registry key {RegistryHive.CurrentUser}\\{_rootKeyPath}.");
                }
                return regKey;
            }
        }

        /// <summary>
        /// Resolves a dotted key to the folder holding its value and the value name. A key with one
        /// segment after the first maps to the root key; longer keys go through
        /// OpenSubKeyRecursive. Any folder other than the root must be disposed by the caller.
        /// </summary>
        private RegistryFolderAndKey GetKeyFrom(string key, bool createIfNotExists = false)
        {
            List<string> splittedKeys = key.Split(KeySeparator).Skip(1).Reverse().ToList(); // Reverse to start at the back.
            return new RegistryFolderAndKey(splittedKeys.Count == 1 ? _rootKey : OpenSubKeyRecursive(_rootKey, new Stack<string>(splittedKeys.Skip(1)), createIfNotExists),
                splittedKeys.First());
        }

        /// <summary>
        /// A missing value and a missing folder both count as absent.
        /// </summary>
        private bool KeyExists(string key)
        {
            return Get(key) != null;
        }

        /// <summary>
        /// Pops one folder name, opens that folder writable and creates it if missing when allowed.
        /// Each intermediate key is disposed by the using block after the deeper call returns, so
        /// only the innermost key stays open. A missing folder without creation ends the walk with
        /// null.
        /// </summary>
        private RegistryKey OpenSubKeyRecursive(RegistryKey fromKey, Stack<string> subKeys, bool createNew = true)
        {
            string folderName = subKeys.Pop();
            RegistryKey folder = fromKey.OpenSubKey(folderName, true);
            if (folder == null && createNew)
            {
                folder = fromKey.CreateSubKey(folderName);
            }

            if (folder == null)
            {
                return null;
            }

            if (subKeys.Count == 0)
            {
                return folder;
            }

            using (folder)
            {
                return OpenSubKeyRecursive(folder, subKeys, createNew);
            }
        }

        /// <summary>
        /// The loop arms a notification on the root key and its subtree, blocks on the event, then
        /// schedules OnSettingsUpdated with a 500 ms throttle. Cancellation is checked after each
        /// wake, so StopRegistryMonitor ends the thread by cancelling and then setting the event.
        /// </summary>
        private void StartRegistryMonitor()
        {
            if (_rootKey == null)
            {
                return;
            }
            _threadEvent = new AutoResetEvent(false);
            _cancellationTokenSource = new CancellationTokenSource();
            var cancelationToken = _cancellationTokenSource.Token;
            _registryMonitorThread = new Thread(() => {
                while (!cancelationToken.IsCancellationRequested)
                {
                    var result = RegNotifyChangeKeyValue(_rootKey.Handle, true,
                        REG_NOTIFY_CHANGE.NAME | REG_NOTIFY_CHANGE.LAST_SET, _threadEvent.SafeWaitHandle, true);
                    if (result == ErrorSuccess)
                    {
                        _threadEvent.WaitOne();
                        if(cancelationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        _delayedSettingsUpdatedHandler.Trigger(() => OnSettingsUpdated(), 500);
                    }
                }
            });
            // Background, so a running monitor does not keep the process alive.
            _registryMonitorThread.IsBackground = true;
            _registryMonitorThread.Name = "Registry monitoring thread";
            _registryMonitorThread.Start();
        }

        /// <summary>
        /// Passes an empty dictionary, so listeners learn only that something changed, not which
        /// keys. The release in finally keeps a throwing handler from blocking later notifications.
        /// </summary>
        private async Task OnSettingsUpdated() {

            await _lock.WaitAsync();
            try
            {
                await this.SettingsUpdated.InvokeAsync(this,
                    new SettingsUpdatedEventArgs(new Dictionary<string, string>()));
            } 
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// The order matters. Cancel first, then set the event so a thread blocked in WaitOne wakes
        /// and sees the cancellation. Join before disposing the event and token source the thread
        /// still uses. Nulling the fields makes a second call do nothing.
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

        /// <summary>
        /// Tries up to three times, 50 ms apart, when an IOException occurs. If every attempt
        /// fails, it returns an empty array, so the key is treated as having no subkeys.
        /// </summary>
        private string[] GetSubKeyNames(RegistryKey key)
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    return key.GetSubKeyNames();
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                }
            }

            return new string[0];
        }

        /// <summary>
        /// Uses the same retry rule as GetSubKeyNames, applied to value names.
        /// </summary>
        private string[] GetValueNames(RegistryKey key)
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    return key.GetValueNames();
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                }
            }

            return new string[0];
        }

        /// <summary>
        /// Result of GetKeyFrom: the folder holding the value, which is null when a lookup without
        /// creation finds no folder, and the value name.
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
    }
}
