using System;
using Microsoft.Win32;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// The registry helper of the common registry library, with reading as text, value kinds,
    /// flushing and value deletion added. Flushing writes the key to disk before returning.
    /// </summary>
    public sealed class RegistryHelper : IRegistryHelper, IDisposable
    {
        private readonly Tobii.Tech.NETCommon.Registry.RegistryHelper _helper;

        public RegistryHelper(RegistryHive hive, string subKey)
        {
            _helper = new Tobii.Tech.NETCommon.Registry.RegistryHelper(hive, subKey);
        }

        public RegistryKey BaseKey
        {
            get { return _helper.BaseKey; }
            set { _helper.BaseKey = value; }
        }

        public string Subkey
        {
            get { return _helper.Subkey; }
            set { _helper.Subkey = value; }
        }

        public string ReadKey(string keyName)
        {
            using (var key = BaseKey.OpenSubKey(Subkey))
            {
                return key?.GetValue(keyName)?.ToString();
            }
        }

        public bool WriteKey(string keyName, object value)
        {
            return _helper.WriteKey(keyName, value);
        }

        public bool WriteKey(string keyName, object value, bool flush)
        {
            return WriteKey(keyName, value, RegistryValueKind.Unknown, flush);
        }

        public bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind)
        {
            return WriteKey(keyName, value, registryValueKind, false);
        }

        public bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind, bool flush)
        {
            using (var key = BaseKey.CreateSubKey(Subkey))
            {
                if (key == null)
                {
                    return false;
                }

                key.SetValue(keyName, value ?? string.Empty, registryValueKind);
                if (flush)
                {
                    key.Flush();
                }

                return true;
            }
        }

        public bool DeleteKey(string keyName)
        {
            using (var key = BaseKey.OpenSubKey(Subkey, true))
            {
                if (key == null || key.GetValue(keyName) == null)
                {
                    return false;
                }

                key.DeleteValue(keyName, false);
                return true;
            }
        }

        public bool DeleteSubkey()
        {
            return _helper.DeleteSubkey();
        }

        public bool DeleteSubkeyTree()
        {
            return _helper.DeleteSubkeyTree();
        }

        public void Close()
        {
            _helper.Close();
        }

        public void Dispose()
        {
            _helper.Dispose();
        }
    }
}
