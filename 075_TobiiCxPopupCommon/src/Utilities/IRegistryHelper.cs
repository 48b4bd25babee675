using Microsoft.Win32;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Reads and writes the values of one registry key, Subkey below BaseKey.
    /// </summary>
    public interface IRegistryHelper
    {
        RegistryKey BaseKey { get; set; }
        string Subkey { get; set; }

        /// <summary>
        /// The value as a string, or null when the key or value is missing.
        /// </summary>
        string ReadKey(string keyName);

        bool WriteKey(string keyName, object value);
        bool WriteKey(string keyName, object value, bool flush);
        bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind);
        bool WriteKey(string keyName, object value, RegistryValueKind registryValueKind, bool flush);

        /// <summary>
        /// Deletes the value; false when there was none.
        /// </summary>
        bool DeleteKey(string keyName);

        bool DeleteSubkey();
        bool DeleteSubkeyTree();
        void Close();
    }
}
