/*
 * Stores settings as string values in the current user's 32-bit registry view under one root key,
 * mapping a dotted key such as "EyeX.Applications.<id>.Name" to a path: the first segment is
 * dropped, the middle segments are nested subkeys under the root, and the last is the value name.
 * Gets, sets and resets open the subkeys they need and dispose them afterwards, while the root key
 * stays open for the provider's lifetime. A background thread asks Windows to signal an event when
 * anything under the root changes and passes each signal to a throttled invoker that raises
 * SettingsUpdated. Dispose stops that thread before closing the root key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class RegistrySettingsProvider : DisposableBase, ISettingsProvider
    {
        #region Registry monitoring

        /// <summary>
        /// Win32 call; with asynchronous true it returns at once and signals hEvent on the next
        /// change, once per registration.
        /// </summary>
        [DllImport("Advapi32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int RegNotifyChangeKeyValue(SafeHandle hKey, [MarshalAs(UnmanagedType.Bool)] bool watchSubtree, REG_NOTIFY_CHANGE notifyFilter, SafeHandle hEvent, [MarshalAs(UnmanagedType.Bool)] bool asynchronous);

        /// <summary>
        /// NAME reports subkeys added or deleted and LAST_SET reports value changes; the monitor
        /// watches those two.
        /// </summary>
        [Flags]
        private enum REG_NOTIFY_CHANGE : uint
        {
            NAME = 0x1,
            ATTRIBUTES = 0x2,
            LAST_SET = 0x4,
            SECURITY = 0x8,
        }

        #endregion

        // ReSharper disable InconsistentNaming
        private const int ErrorSuccess = 0;
        // ReSharper restore InconsistentNaming
        private const char KeySeparator = '.';
        /// <summary>
        /// First segment of every dotted key; it stands for the root folder and is skipped when
        /// keys are split, and the full Reset puts it back in front of subkey names to compare them
        /// with excluded prefixes.
        /// </summary>
        private const string StartKey = "EyeX";

        /// <summary>
        /// Folder is the registry key that holds the value, either the root itself or an opened
        /// subkey the caller must dispose, and Key is the value name.
        /// </summary>
        private struct RegistryFolderAndKey
        {
            public readonly RegistryKey Folder;
            public readonly string Key;

            public RegistryFolderAndKey(RegistryKey folder, string key)
                : this()
            {
                Folder = folder;
                Key = key;
            }
        }

        private readonly string                                                     _rootKeyPath;
        /// <summary>
        /// Collapses bursts of change signals from the monitor thread into fewer SettingsUpdated
        /// events.
        /// </summary>
        private readonly ThrottledInvoker                                           _delayedSettingsUpdatedHandler = new ThrottledInvoker(500);

        private RegistryKey _rootKey;
        private Thread      _registryMonitorThread;
        private AutoResetEvent _threadEvent;
        private CancellationTokenSource _cancellationTokenSource;

        public RegistrySettingsProvider(string rootKeyPath = @"SOFTWARE\Tobii\EyeX")
        {
            _rootKeyPath = rootKeyPath;
            // Opens or creates the root and throws if that fails, so _rootKey is set once
            // construction succeeds.
            _rootKey = GetBaseSettingsKey();

            StartRegistryMonitor();
        }

        /// <summary>
        /// Callback method invoked when the settings has been updated, possibly by another application accessing the registry values.
        /// </summary>
        public event EventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        /// <summary>
        /// Returns null when the folder or the value is missing, without creating anything. The
        /// cast throws InvalidCastException if the value exists but is not a string, such as a
        /// DWORD. The folder is disposed unless it is the shared root.
        /// </summary>
        public string GetBy(string key)
        {
            var folderAndKey = GetKeyFrom(key);
            var value = (string) folderAndKey.Folder?.GetValue(folderAndKey.Key);
            if (folderAndKey.Folder != _rootKey)
            {
                folderAndKey.Folder?.Dispose();
            }

            return value;
        }

        /// <summary>
        /// Returns every value in the named folder and all folders below it, keyed by full dotted
        /// path, or an empty dictionary when the folder does not exist. For "EyeX.Applications" the
        /// segments after the first are just "Applications", so that subkey of the root is opened.
        /// </summary>
        public IDictionary<string, string> GetByRoot(string rootKey)
        {
            // Reversed because the Stack constructor pushes items in order, leaving the first path
            // segment on top to be popped first.
            var recursiveKeys = rootKey.Split(KeySeparator).Skip(1).Reverse().ToList();
            var recursiveKey  = OpenSubKeyRecursive(_rootKey, new Stack<string>(recursiveKeys), false);
            if (recursiveKey == null)
            {
                return new Dictionary<string, string>();
            }

            using (recursiveKey)
            {
                var values = new Dictionary<string, string>();
                LoadFolderValues(recursiveKey, rootKey, values);

                return values;
            }
        }

        /// <summary>
        /// Creates any missing folders on the way; a folder other than the root is disposed after
        /// the write.
        /// </summary>
        public void Set(string key, string value)
        {
            var folderAndKey = GetKeyFrom(key, createIfNotExists: true);
            folderAndKey.Folder.SetValue(folderAndKey.Key, value);
            if (folderAndKey.Folder != _rootKey)
            {
                folderAndKey.Folder.Dispose();
            }
        }

        /// <summary>
        /// Deletes one value if present, then walks back up the path deleting each folder left with
        /// no values and no subfolders. If any folder on the path is missing, the keys opened so
        /// far are disposed and nothing changes. A missing value is ignored since DeleteValue is
        /// told not to throw.
        /// </summary>
        public void Reset(string key)
        {
            var keys    = key.Split(KeySeparator).Skip(1).Reverse().ToList();
            var lastKey = keys.First();

            // If only root key then remove from there
            if (keys.Count == 1)
            {
                _rootKey.DeleteValue(lastKey, false);

                return;
            }

            var currentRoot = _rootKey;
            var restKeys    = new Stack<string>(keys.Skip(1));

            // Each entry is an opened folder and its name, so a folder can be deleted through its
            // parent just below it on the stack, or through the root for the topmost one.
            var keyStack = new Stack<Tuple<RegistryKey, string>>();
            while (!restKeys.IsEmpty())
            {
                var currentKey = restKeys.Pop();

                var newKey = currentRoot.OpenSubKey(currentKey, true);

                if (newKey != null)
                {
                    keyStack.Push(new Tuple<RegistryKey, string>(newKey, currentKey));

                    currentRoot = newKey;
                }
                else
                {
                    keyStack.ForEach(rk => rk.Item1.Dispose());

                    return;
                }
            }

            if (!keyStack.IsEmpty())
            {
                keyStack.Peek().Item1.DeleteValue(lastKey, false);
            }

            while (!keyStack.IsEmpty())
            {
                var rk     = keyStack.Pop();
                var folder = rk.Item1;

                var deletingKey = rk.Item2;
                // For example, after removing Name from "EyeX.Applications.<id>", the <id> folder
                // is deleted if its Icon and Enabled values are gone too, and then Applications if
                // no other ids remain under it.
                if (folder.GetValueNames().IsEmpty() && folder.GetSubKeyNames().IsEmpty())
                {
                    if (keyStack.Count > 0)
                    {
                        keyStack.Peek().Item1.DeleteSubKey(deletingKey);
                    }
                    else
                    {
                        _rootKey.DeleteSubKey(deletingKey);
                    }

                }

                folder.Dispose();
            }
        }

        /// <summary>
        /// Deletes each subkey tree of the root unless "EyeX." plus its name starts with an
        /// excluded prefix: subkey "Applications" becomes "EyeX.Applications" and is kept when that
        /// string is excluded. Values stored directly in the root are then all deleted regardless
        /// of exclusions, and Flush writes the changes to disk.
        /// </summary>
        public void Reset(IEnumerable<string> excludedSettings = null)
        {
            // Delete all sub keys
            foreach (var subKeyName in _rootKey.GetSubKeyNames())
            {
                var settingKey = StartKey + '.' + subKeyName;
                if (excludedSettings == null || excludedSettings.All(s => !settingKey.StartsWith(s, StringComparison.InvariantCulture)))
                {
                    _rootKey.DeleteSubKeyTree(subKeyName);
                }
            }

            // Delete all values in root
            foreach (var valueName in _rootKey.GetValueNames())
            {
                _rootKey.DeleteValue(valueName);
            }

            _rootKey.Flush();
        }

        /// <summary>
        /// For each property path of UserSettings, writes the default from its Setting attribute,
        /// or an empty string when it has none, where no value exists yet, or everywhere when
        /// overwriteAll is true.
        /// </summary>
        public void Upgrade(bool overwriteAll = false)
        {
            foreach (var keyVals in SettingsUtils.ListAllPropertyNamesRecursive(typeof (UserSettings), StartKey))
            {
                var value = "";
                var attr  = keyVals.Value.GetCustomAttribute<SettingAttribute>();
                if (attr != null)
                {
                    value = attr.DefaultValue;
                }

                // KeyExists goes through GetBy, so a value that exists but is empty counts as
                // present and is left alone.
                if (overwriteAll || !KeyExists(keyVals.Key))
                {
                    Set(keyVals.Key, value);
                }
            }
        }

        /// <summary>
        /// Recurses depth-first, joining folder names with dots; each subfolder is opened read-only
        /// and disposed once its values are collected.
        /// </summary>
        private void LoadFolderValues(RegistryKey folderKey, string folderPath, IDictionary<string, string> values)
        {
            foreach (var valueName in folderKey.GetValueNames())
            {
                values[folderPath + '.' + valueName] = (string) folderKey.GetValue(valueName);
            }

            foreach (var subKeyName in folderKey.GetSubKeyNames())
            {
                var key = folderKey.OpenSubKey(subKeyName);
                if (key != null)
                {
                    using (key)
                    {
                        LoadFolderValues(key, folderPath + '.' + subKeyName, values);
                    }
                }
            }
        }

        private RegistryKey GetBaseSettingsKey()
        {
            // The 32-bit view makes 32-bit and 64-bit processes on 64-bit Windows see the same
            // keys; CreateSubKey opens the key if it already exists.
            using (var registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                var key = registry.CreateSubKey(_rootKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key == null)
                {
                    throw new InvalidOperationException($"Could not open or create registry key {RegistryHive.CurrentUser}\\{_rootKeyPath}.");
                }

                return key;
            }
        }

        private RegistryFolderAndKey GetKeyFrom(string key, bool createIfNotExists = false)
        {
            var keys    = key.Split(KeySeparator).Skip(1).Reverse().ToList();
            var lastKey = keys.First();
            // For "EyeX.Applications.<id>.Name" the reversed segments are Name, <id>,
            // Applications: Name becomes the value name, and the stack built from <id>,
            // Applications pops Applications first, then <id>. A two-segment key such as
            // "EyeX.Something" uses the root itself.
            return new RegistryFolderAndKey(keys.Count == 1 ? _rootKey : OpenSubKeyRecursive(_rootKey, new Stack<string>(keys.Skip(1)), createIfNotExists), lastKey);
        }

        private bool KeyExists(string key)
        {
            return GetBy(key) != null;
        }

        /// <summary>
        /// Pops one segment per level, opening each level writable and creating it when createNew
        /// is set; returns null when a segment is missing and not created. Each intermediate key is
        /// disposed by the using once the deeper call returns, so only the final key reaches the
        /// caller, who must dispose it.
        /// </summary>
        private RegistryKey OpenSubKeyRecursive(RegistryKey fromKey, Stack<string> subKeys, bool createNew = true)
        {
            var currentKey = subKeys.Pop();
            var newKey = fromKey.OpenSubKey(currentKey, true);
            if (newKey == null && createNew)
            {
                newKey = fromKey.CreateSubKey(currentKey);
            }

            if (newKey == null)
            {
                return null;
            }

            if (subKeys.Count == 0)
            {
                return newKey;
            }

            using (newKey)
            {
                return OpenSubKeyRecursive(newKey, subKeys, createNew);
            }
        }

        private void StartRegistryMonitor()
        {
            if (_rootKey == null)
            {
                return;
            }

            _threadEvent = new AutoResetEvent(false);
            _cancellationTokenSource = new CancellationTokenSource();
            var cancelationToken = _cancellationTokenSource.Token;

            // The loop registers again after each signal because one registration reports only one
            // change.
            _registryMonitorThread = new Thread(() =>
            {
                while (!cancelationToken.IsCancellationRequested)
                {
                    var res = RegNotifyChangeKeyValue(_rootKey.Handle, true, REG_NOTIFY_CHANGE.NAME | REG_NOTIFY_CHANGE.LAST_SET, _threadEvent.SafeWaitHandle, true);
                    if (res == ErrorSuccess)
                    {
                        // Blocks until a change is reported or StopRegistryMonitor sets the event;
                        // the cancellation check below tells the two apart.
                        _threadEvent.WaitOne();

                        if (cancelationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // SettingsUpdated is raised through the throttled invoker rather than
                        // directly from this thread.
                        _delayedSettingsUpdatedHandler.Trigger(OnSettingsUpdated);
                    }
                }
            }) {IsBackground = true, Name = "Registry monitoring thread"};

            _registryMonitorThread.Start();
        }

        private void OnSettingsUpdated()
        {
            // The dictionary is empty, so subscribers learn only that something changed and must
            // reload what they need, as AcceleratedApplicationsSettings does.
            SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs(new Dictionary<string, string>()));
        }

        /// <summary>
        /// Cancels first and then sets the event so a waiting thread wakes and sees the
        /// cancellation; Join comes before disposing the event and token so the thread never
        /// touches them after disposal.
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
            // The monitor thread passes the root key's handle to the registry, so it is stopped
            // before the key is closed.
            StopRegistryMonitor();

            if (_rootKey != null)
            {
                _rootKey.Dispose();
                _rootKey = null;
            }
            base.DisposeManagedResources();
        }
    }
}
