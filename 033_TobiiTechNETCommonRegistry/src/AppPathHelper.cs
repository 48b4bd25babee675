/*
 * Reads the "Path" value of an application's App Paths entry from the 32-bit HKEY_LOCAL_MACHINE
 * view, giving null when the key is missing or the value isn't a string.
 */
using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Registry
{
    public static class AppPathHelper
    {
        public static string GetAppPath(string appKey)
        {
            using (var regKey = RegistryHive32Helper.OpenSubKey(RegistryHive.LocalMachine, RegistryKeys.WindowsAppPaths + "\\" + appKey))
            {
                return (regKey?.GetValue("Path", null) as string);
            }
        }
    }
}
