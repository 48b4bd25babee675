namespace ZalreRia.SharedComponents.OS
{
    using System;

    /// <summary>
    /// Windows versions by their NT version number.
    /// </summary>
    public static class OperatingSystemExtensions
    {
        public static bool IsWindows7(this OperatingSystem os)
        {
            return IsWindowsVersion(os, 6, 1);
        }

        public static bool IsWindows80(this OperatingSystem os)
        {
            return IsWindowsVersion(os, 6, 2);
        }

        public static bool IsWindows81(this OperatingSystem os)
        {
            return IsWindowsVersion(os, 6, 3);
        }

        public static bool IsWindows10(this OperatingSystem os)
        {
            return IsWindowsVersion(os, 10, 0);
        }

        private static bool IsWindowsVersion(OperatingSystem os, int major, int minor)
        {
            return os.Platform == PlatformID.Win32NT && os.Version.Major == major && os.Version.Minor == minor;
        }
    }
}
