/*
 * Looks up an executable's install folder in the machine-wide App Paths registry key, using
 * executable file names such as the two constants as the subkey.
 */
using System.IO;
using Microsoft.Win32;

namespace Tobii.Service.TemporaryCommon
{
    public static class AppPathHelper
    {
        public const string EyeXInteraction = "Tobii.EyeX.Interaction.exe";
        public const string EyeXEngine = "Tobii.EyeX.Engine.exe";

        public static string GetAppPath(string appKey)
        {
            // The result is null if the subkey or the Path value is missing, or if the value is
            // not a string.
            return Registry.GetValue(
                        $"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{appKey}", 
                        "Path",
                        null) as string;
        }
    }
}
