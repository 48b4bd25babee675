/*
 * Imitates the registry helper with an in-memory dictionary, so values written through WriteKey
 * are kept per helper instance and read back by ReadKey. The hive and Subkey are joined with the
 * value name into a composite key, which keeps the same name under different subkeys or hives
 * apart. BaseKey still maps the hive to the real root key object. The subkey-deletion members just
 * return true, and Close and Dispose do nothing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Tobii.Cx.Popup.Common.Utilities;

namespace Tobii.UpdateNotifier.Wrappers
{
    public class MockRegistryHelper : IDisposableRegistryHelper
    {
        /// <summary>
        /// One stored value; Key keeps the plain name, while the dictionary is keyed by the
        /// composite name.
        /// </summary>
        private class RegistryItem
        {
            public string Key { get; set; }
            public object Value { get; set; }
            public RegistryValueKind RegistryValueKind { get; set; }
        }

        public MockRegistryHelper()
            : this(RegistryHive.LocalMachine, string.Empty)
        {
        }

        public MockRegistryHelper(RegistryHive hive)
            : this(hive, string.Empty) 
        {
        }

        /// <summary>
        /// Any hive outside the six listed cases throws NotSupportedException; the listed ones map
        /// to their Registry root keys.
        /// </summary>
        public MockRegistryHelper(RegistryHive hive, string subKey)
        {
            Subkey = subKey;
            _hive = hive;

            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    BaseKey = Registry.ClassesRoot;
                    break;
                case RegistryHive.CurrentConfig:
                    BaseKey = Registry.CurrentConfig;
                    break;
                case RegistryHive.CurrentUser:
                    BaseKey = Registry.CurrentUser;
                    break;
                case RegistryHive.LocalMachine:
                    BaseKey = Registry.LocalMachine;
                    break;
                case RegistryHive.PerformanceData:
                    BaseKey = Registry.PerformanceData;
                    break;
                case RegistryHive.Users:
                    BaseKey = Registry.Users;
                    break;
                default:
                    throw new NotSupportedException("Unsupported registry hive");
            }
        }

        readonly Dictionary<string, RegistryItem> _mockRegistry = new Dictionary<string, RegistryItem>();
        private readonly RegistryHive _hive;


        public RegistryKey BaseKey
        {
            get;
            set;
        }

        /// <summary>
        /// Builds the dictionary key from the hive name, Subkey and value name; e.g. hive
        /// LocalMachine, Subkey "App" and key "Path" give "LocalMachineApp\Path". Subkey is read on
        /// every call, so changing it later switches which entries are visible.
        /// </summary>
        private string TotalKey(string keyName)
        {
            return _hive.ToString() + Subkey + @"\" + keyName;
        }

        /// <summary>
        /// Returns null both for a missing entry and for an entry stored with a null value;
        /// anything else comes back through ToString, e.g. a stored int 5 reads as "5".
        /// </summary>
        public string ReadKey(string keyName)
        {
            string composedKey = TotalKey(keyName);

            if (!_mockRegistry.ContainsKey(composedKey))
            {
                return null;
            }

            object value = _mockRegistry[composedKey].Value;

            if (value == null)
                return null;

            return _mockRegistry[composedKey].Value.ToString();
        }

        public bool WriteKey(string keyName, object value)
        {
            return WriteKey(keyName, value, false);
        }


        /// <summary>
        /// Overwrites the value of an existing entry but keeps its earlier value kind, while a new
        /// entry gets the enum's default kind; always reports success.
        /// </summary>
        public bool WriteKey(string keyName, object value, bool flush)
        {
            var composedKey = TotalKey(keyName);
            RegistryItem registryItem;
            if (_mockRegistry.ContainsKey(composedKey))
            {
                registryItem = _mockRegistry[composedKey];
                registryItem.Value = value;
            }
            else
            {
                registryItem = new RegistryItem { Key = keyName, Value = value };
                _mockRegistry[composedKey] = registryItem;
            }

            return true;
        }

        public bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind)
        {
            return WriteKey(keyName, value, registryValueKind, false);            
        }

        /// <summary>
        /// Like the overload above, but also stores or replaces the value kind.
        /// </summary>
        public bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind, bool flush)
        {
            var composedKey = TotalKey(keyName);
            RegistryItem registryItem;
            if (_mockRegistry.ContainsKey(composedKey))
            {
                registryItem = _mockRegistry[composedKey];
                registryItem.Value = value;
                registryItem.RegistryValueKind = registryValueKind;
            }
            else
            {
                registryItem = new RegistryItem { Key = keyName, Value = value, RegistryValueKind = registryValueKind };
                _mockRegistry[composedKey] = registryItem;
            }

            return true;
        }

        /// <summary>
        /// Returns false when no entry had that composite key.
        /// </summary>
        public bool DeleteKey(string keyName)
        {
            var composedKey = TotalKey(keyName);
            return _mockRegistry.Remove(composedKey);
        }

        public void Dispose()
        {
        }

        public string Subkey { get; set; }
        public bool DeleteSubkey()
        {
            return true;
        }

        public bool DeleteSubkeyTree()
        {
            return true;
        }

        public void Close()
        {
        }
    }
}
