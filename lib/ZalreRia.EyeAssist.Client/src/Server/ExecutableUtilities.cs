namespace ZalreRia.EyeAssist.Client.Server
{
    using System.IO;

    /// <summary>
    /// The programs of the suite that the EyeAssist programs start.
    /// </summary>
    public enum ExecutableApplication
    {
        EyeAssistServer,
        WindowsControlApplication,
        WindowsControlSettingsApplication,
        SmorgasbordApplication
    }

    /// <summary>
    /// Where the suite's programs are: all are installed in one folder, the one holding this library.
    /// </summary>
    public static class ExecutableUtilities
    {
        public static string InstallationDirectory
        {
            get { return Path.GetDirectoryName(typeof(ExecutableUtilities).Assembly.Location); }
        }

        public static string GetExecutablePath(ExecutableApplication application)
        {
            return Path.Combine(InstallationDirectory, GetExecutableName(application));
        }

        private static string GetExecutableName(ExecutableApplication application)
        {
            switch (application)
            {
                case ExecutableApplication.EyeAssistServer:
                    return "ZalreRia.EyeAssist.Server.exe";
                case ExecutableApplication.WindowsControlApplication:
                    return "Tobii.GazeSelection.Startup.exe";
                case ExecutableApplication.WindowsControlSettingsApplication:
                    return "ZalreRia.WindowsControl.Settings.exe";
                default:
                    return "ZalreRia.EyeAssist.Smorgasbord.exe";
            }
        }
    }

    public static class AssemblyUtilities
    {
        /// <summary>
        /// The product version of a program or library file, or null when the file is missing.
        /// </summary>
        public static string GetProductVersion(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).ProductVersion;
            return string.IsNullOrEmpty(version) ? null : version;
        }
    }
}
