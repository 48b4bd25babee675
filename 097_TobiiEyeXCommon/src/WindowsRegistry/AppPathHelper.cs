/*
 * Looks up an executable's install folder from the Windows App Paths registry entry for that file
 * name.
 */
using Microsoft.Win32;

namespace Tobii.EyeX.Common.WindowsRegistry
{
    public static class AppPathHelper
    {
        public const string EyeXInteraction = "Tobii.EyeX.Interaction.exe";
        public const string EyeXEngine = "Tobii.EyeX.Engine.exe";

        public static string GetAppPath(string appKey)
        {
            // Null comes back when the key or its Path value is absent, or when the value isn't a
            // string.
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + appKey, "Path", null) as string;
        }
    }
}
