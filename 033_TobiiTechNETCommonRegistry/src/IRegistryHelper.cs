/*
 * Abstracts registry access around a current base key and Subkey that reads and writes are
 * relative to. Callers first call SetBaseKey and assign Subkey, then read, write, enumerate or
 * delete beneath that location. Nested reads take an extra relative path.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Registry
{
    public interface IRegistryHelper
    {
        RegistryKey BaseKey { get; set; }
        string Subkey { get; set; }

        string ReadKey(string keyName);

        int ReadKeyInt(string keyName);

        byte[] ReadKeyBinary(string keyName);

        bool WriteKey(string keyName, object value);

        bool DeleteSubkey();

        bool DeleteSubkeyTree();

        ReadOnlyDictionary<string, string> ReadAllStringKeys(string keyName, string keyFilter = "");

        IReadOnlyList<string> GetAllSubkeysNamesForTobii();

        IReadOnlyList<string> GetAllSubkeys();

        bool HasSubKey(string subKeyName);

        void Close();

        void SetBaseKey(RegistryHive hive, RegistryView view = RegistryView.Default);

        bool CreateSubKey(string subKey);

        bool CreateNestedKey(string key);

        /// <summary>
        /// Reads value keyName from the path subKey under the current Subkey, as
        /// DriverAccountProvider does for "installation\PlatformSettings".
        /// </summary>
        string ReadNestedKey(string keyName, string subKey);

        bool EnsureSubkeys(params string[] pathElements);

        bool DeleteValue(string registrySubKey, string valueName);
    }
}
