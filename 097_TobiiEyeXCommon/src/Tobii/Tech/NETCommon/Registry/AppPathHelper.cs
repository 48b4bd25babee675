namespace Tobii.Tech.NETCommon.Registry
{
    using Microsoft.Win32;

    /// <summary>
    /// Looks up a program's install folder from the machine-wide App Paths list; the key is the
    /// executable file name, as in the constants below.
    /// </summary>
    public static class AppPathHelper
    {
        /// <summary>
        /// The well-known application path for Tobii.EyeX.Interaction.exe
        /// </summary>
        public const string EyeXInteraction = "Tobii.EyeX.Interaction.exe";

        /// <summary>
        /// The well-known application path for Tobii.EyeX.Engine.exe
        /// </summary>
        public const string EyeXEngine = "Tobii.EyeX.Engine.exe";

        /// <summary>
        /// Retrieves the path to the specified application.
        /// </summary>
        /// <param name="appKey">The application path. Common paths are stored as constants. See <see cref="EyeXInteraction"/> and <see cref="EyeXEngine"/>.</param>
        /// <returns>The value of the "Path" value for the requested application, or null if the application was not registered.</returns>
        public static string GetAppPath(string appKey)
        {
            // Opened read-only. If the key is absent, rKey is null and the using block disposes
            // nothing.
            using (RegistryKey rKey = RegistryHive32Helper.OpenSubKey(RegistryHive.LocalMachine, $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{appKey}", false))
            {
                // Yields null when the key is missing, the Path value is missing, or Path is not a
                // string.
                return rKey?.GetValue("Path", null) as string;
            }
        }
    }
}
