namespace Tobii.EyeX.Common.Configuration
{
    using System;

    using Tobii.EyeX.Common.Interop;
    using Tobii.Tech.NETCommon.Interop;

    /// <summary>
    /// Windows version checks and path expansion with the %MYDOCUMENTS% placeholder.
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        ///     The placeholder for the My Documents folder.
        /// </summary>
        public const string MYDOCUMENTS = "%MYDOCUMENTS%";

        /// <summary>
        ///     The instance of the <see cref="Kernel32Facade" /> to be used.
        /// </summary>
        private static readonly Kernel32Facade Kernel32 = new Kernel32();

        /// <summary>
        ///     Gets an indication whether the current Windows version is 10.or higher.
        /// </summary>
        public static bool IsWindows10OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows10);

        /// <summary>
        ///     Gets an indication whether the current Windows version is 8.1 or higher.
        /// </summary>
        public static bool IsWindows8Point1OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows8Point1);

        /// <summary>
        ///     Gets an indication whether the current Windows version is 8 or higher.
        /// </summary>
        public static bool IsWindows8OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows8);

        /// <summary>
        ///     Gets an indication whether the current Windows version is 7 SP1 or higher.
        /// </summary>
        public static bool IsWindows7SP1OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows7SP1);

        /// <summary>
        ///     Gets an indication whether the current Windows version is 7 or higher.
        /// </summary>
        public static bool IsWindows7OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows7);

        /// <summary>
        ///     Gets an indication whether the current Windows version is the speicified or higher.
        /// </summary>
        /// <remarks>
        ///     Only the major/minor version and service pack should be compared.
        /// </remarks>
        /// <param name="windowsVersion">The version to compare.</param>
        /// <returns>true if the current version is equal to or higher than the specified version.</returns>
        public static bool IsWindowsVersionOrHigher(WindowsVersion windowsVersion)
        {
            return IsWindowsVersionOrHigher(windowsVersion.Major, windowsVersion.Minor, windowsVersion.ServicePack);
        }

        /// <summary>
        ///     Gets a value indicating whether the current Windows version is the same or higher.
        /// </summary>
        /// <remarks>
        ///     Inspired by: http://www.codeproject.com/Articles/993139/How-to-detect-that-the-current-OS-is-windows
        /// </remarks>
        /// <param name="major">The major version to compare.</param>
        /// <param name="minor">The minor version to compare.</param>
        /// <param name="servicepack">The service pack to compare.</param>
        /// <returns>
        ///     true if the current version is the same or higher than the specified version; otherwise, false.
        /// </returns>
        private static bool IsWindowsVersionOrHigher(int major, int minor, short servicepack)
        {
            // Only the fields named in the type mask below are compared, so the rest of the struct
            // may stay at its defaults.
            var osInfo = new Kernel32Facade.OsVersionInfoEx();
            // Each condition is merged into this mask in turn; dropping one of these calls stops
            // that field from being checked.
            var versionMask = 0UL;
            versionMask = Kernel32.VerSetConditionMask(
                              versionMask,
                              Kernel32Facade.VersionTypeFlags.VER_MAJORVERSION,
                              Kernel32Facade.VersionConditionalFlags.VER_GREATER_EQUAL);
            versionMask = Kernel32.VerSetConditionMask(
                              versionMask,
                              Kernel32Facade.VersionTypeFlags.VER_MINORVERSION,
                              Kernel32Facade.VersionConditionalFlags.VER_GREATER_EQUAL);
            versionMask = Kernel32.VerSetConditionMask(
                              versionMask,
                              Kernel32Facade.VersionTypeFlags.VER_SERVICEPACKMAJOR,
                              Kernel32Facade.VersionConditionalFlags.VER_GREATER_EQUAL);

            osInfo.MajorVersion = major;
            osInfo.MinorVersion = minor;
            osInfo.ServicePackMajor = servicepack;
            // The same three type flags must appear here as in the mask above, or
            // VerifyVersionInfo sees a field with no condition.
            return Kernel32.VerifyVersionInfo(
                ref osInfo,
                Kernel32Facade.VersionTypeFlags.VER_MAJORVERSION | Kernel32Facade.VersionTypeFlags.VER_MINORVERSION
                | Kernel32Facade.VersionTypeFlags.VER_SERVICEPACKMAJOR,
                versionMask);
        }

        /// <summary>
        ///     Expands the provided path expanding the My Documents path.
        /// </summary>
        /// <param name="path">The path to expand.</param>
        /// <returns>The expanded string.</returns>
        public static string ExpandEnvironmentVariables(string path)
        {
            // Expand all environment variables
            path = Environment.ExpandEnvironmentVariables(path);

            // Expand special case environment variables
            var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Done after the environment expansion; Environment.ExpandEnvironmentVariables leaves
            // a name it cannot resolve unchanged, so the placeholder survives for this replace.
            // The replace is case-sensitive, so "%mydocuments%" is left as it is.
            path = path.Replace(MYDOCUMENTS, myDocuments);
            return path;
        }

        /// <summary>
        ///     Gets the name of operating system.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetOsName()
        {
            // Checked from newest to oldest; since each check means "this or higher", the first
            // match is the closest version. Reordering would report Windows 10 as Windows 7.
            if (IsWindows10OrHigher)
            {
                return "Windows 10";
            }

            if (IsWindows8Point1OrHigher)
            {
                return "Windows 8.1";
            }

            if (IsWindows8OrHigher)
            {
                return "Windows 8";
            }

            if (IsWindows7SP1OrHigher)
            {
                return "Windows 7 SP1";
            }

            if (IsWindows7OrHigher)
            {
                return "Windows 7";
            }

            // Reached for anything older than Windows 7 or when every check fails; the raw version
            // number is shown instead.
            return string.Format("Unknown ({0})", Environment.OSVersion.Version);
        }
    }
}
