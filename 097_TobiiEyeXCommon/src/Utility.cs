/*
 * Opens the local-machine updater key for writing in the 32-bit view. It gives null if that key is
 * absent.
 */
using Microsoft.Win32;

namespace Tobii.EyeX.Common
{
    internal static class Utility
    {
        public static RegistryKey OpenTobiiUpdaterKey()
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            return hklm.OpenSubKey(@"SOFTWARE\Tobii\TobiiUpdater", true);
        }
    }
}
