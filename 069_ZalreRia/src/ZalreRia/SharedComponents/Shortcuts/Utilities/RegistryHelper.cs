namespace ZalreRia.SharedComponents.Shortcuts.Utilities
{
    using Microsoft.Win32;

    /// <summary>
    /// Use <see cref="RegistryHelper"/> to get information from the registry.
    /// </summary>
    public static class RegistryHelper
    {
        #region Properties

        /// <summary>
        /// Gets the data that tells where the Program Files directory is located. 
        /// </summary>
        /// <remarks>
        /// The value is read from the 64-bit registry view, so the native Program Files directory is returned.
        /// </remarks>
        public static string GetProgramFilesPath
        {
            get
            {
                // The 64-bit view returns the native Program Files folder even when this code runs
                // as a 32-bit process. The result is null if the key or value is missing.
                return GetValue(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64), @"SOFTWARE\Microsoft\Windows\CurrentVersion", "ProgramFilesDir") as string;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the value at the <paramref name="subkey"/> and <paramref name="name"/>.
        /// </summary>
        public static object GetValue(RegistryKey handleToRegistryKey, string subkey, string name)
        {
            // Returns null when the subkey is blank, the subkey is missing or the name is not
            // found.
            if (string.IsNullOrWhiteSpace(subkey))
            {
                return null;
            }

            using (var currentVersionSubkey = handleToRegistryKey.OpenSubKey(subkey, false))
            {
                return currentVersionSubkey?.GetValue(name);
            }
        }
        #endregion
    }
}
