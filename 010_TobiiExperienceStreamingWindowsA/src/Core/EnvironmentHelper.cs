/*
 * Answers whether the running Windows is at least, or at most, one of a few named releases. It
 * reads the actual OS version with RtlGetVersion through NtdllFacade. It then compares that
 * version with a table of WindowsVersion values field by field: major, minor, service pack, then
 * build. "At or below X" is computed as "below the next listed release", so every build of X
 * counts. Both checks return false when the version cannot be read.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Interop;
using static Tobii.Tech.NETCommon.Interop.WinApi;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core
{
    public sealed class EnvironmentHelper : IEnvironmentHelper
    {
        private readonly NtdllFacade _ntdllFacade;

        /// <summary>
        /// Each of these properties builds a new WindowsVersion on every access.
        /// </summary>
        private static WindowsVersion Windows7 => new WindowsVersion(6, 1, 0);
        private static WindowsVersion Windows7SP1 => new WindowsVersion(6, 1, 1);
        private static WindowsVersion Windows8 => new WindowsVersion(6, 2, 0);
        private static WindowsVersion Windows8Point1 => new WindowsVersion(6, 3, 0);
        /// <summary>
        /// Windows 10 and 11 share version 10.0 and differ only by build, 10240 versus 22000.
        /// </summary>
        private static WindowsVersion Windows10 => new WindowsVersion(10, 0, 0, 10240);
        private static WindowsVersion Windows11 => new WindowsVersion(10, 0, 0, 22000);

        public EnvironmentHelper(NtdllFacade ntdllFacade)
        {
            _ntdllFacade = ntdllFacade;
        }

        public bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion)
        {
            var success = GetRunningOsVersion(out var runningOSVersion);
            if (!success)
                return false;

            return CheckIfRunningOSVersionIsGreaterOrEqual(runningOSVersion, FromEnumToWindowsVersion(windowsVersion));
        }

        public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion)
        {
            var success = GetRunningOsVersion(out var runningOSVersion);
            if (!success)
                return false;

            // For Windows10 the exclusive bound is Windows11 (10.0 build 22000), so build 19045
            // returns true and build 22621 returns false. For Windows8 the bound is 10.0, so 6.3
            // also counts as Windows8 or lower.
            return CheckIfRunningOSVersionIsLess(runningOSVersion, FromEnumToNextWindowsVersion(windowsVersion));
        }

        private bool GetRunningOsVersion(out OsVersionInfoEx osVersionInfo)
        {
            // The size field must be set before the call. RtlGetVersion returns an NTSTATUS, and
            // any value other than 0 is treated as failure.
            osVersionInfo = new OsVersionInfoEx { OsVersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfoEx)) };
            if (0 != _ntdllFacade.RtlGetVersion(ref osVersionInfo))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lexicographic comparison in which the first differing field decides. Full equality
        /// counts as greater-or-equal. A target whose build is 0 is met by any build of the same
        /// major.minor.SP.
        /// </summary>
        private bool CheckIfRunningOSVersionIsGreaterOrEqual(OsVersionInfoEx runningOsVersion, WindowsVersion windowsVersion)
        {
            if (runningOsVersion.MajorVersion > windowsVersion.Major)
            {
                return true;
            }

            if (runningOsVersion.MajorVersion < windowsVersion.Major)
            {
                return false;
            }

            if (runningOsVersion.MinorVersion > windowsVersion.Minor)
            {
                return true;
            }

            if (runningOsVersion.MinorVersion < windowsVersion.Minor)
            {
                return false;
            }

            if (runningOsVersion.ServicePackMajor > windowsVersion.ServicePack)
            {
                return true;
            }

            if (runningOsVersion.ServicePackMajor < windowsVersion.ServicePack)
            {
                return false;
            }

            if (runningOsVersion.BuildNumber > windowsVersion.BuildNumber)
            {
                return true;
            }

            if (runningOsVersion.BuildNumber < windowsVersion.BuildNumber)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same ordering as the greater-or-equal check but is strict: full equality
        /// returns false, so the bound itself is excluded.
        /// </summary>
        private bool CheckIfRunningOSVersionIsLess(OsVersionInfoEx runningOsVersion, WindowsVersion windowsVersion)
        {
            if (runningOsVersion.MajorVersion < windowsVersion.Major)
            {
                return true;
            }

            if (runningOsVersion.MajorVersion > windowsVersion.Major)
            {
                return false;
            }

            if (runningOsVersion.MinorVersion < windowsVersion.Minor)
            {
                return true;
            }

            if (runningOsVersion.MinorVersion > windowsVersion.Minor)
            {
                return false;
            }

            if (runningOsVersion.ServicePackMajor < windowsVersion.ServicePack)
            {
                return true;
            }

            if (runningOsVersion.ServicePackMajor > windowsVersion.ServicePack)
            {
                return false;
            }

            if (runningOsVersion.BuildNumber < windowsVersion.BuildNumber)
            {
                return true;
            }

            if (runningOsVersion.BuildNumber > windowsVersion.BuildNumber)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Enum values without a case here throw ArgumentOutOfRangeException.
        /// </summary>
        private static WindowsVersion FromEnumToWindowsVersion(WindowsVersionEnum version)
        {
            switch (version)
            {
                case WindowsVersionEnum.Windows7:
                    return Windows7;
                case WindowsVersionEnum.Windows8:
                    return Windows8;
                case WindowsVersionEnum.Windows10:
                    return Windows10;
                case WindowsVersionEnum.Windows11:
                    return Windows11;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the following release as an exclusive upper bound. Windows11 has no successor,
        /// so IsWindowsVersionOrLower(Windows11) throws ArgumentOutOfRangeException instead of
        /// returning.
        /// </summary>
        private static WindowsVersion FromEnumToNextWindowsVersion(WindowsVersionEnum version)
        {
            switch (version)
            {
                case WindowsVersionEnum.Windows7:
                    return Windows8;
                case WindowsVersionEnum.Windows8:
                    return Windows10;
                case WindowsVersionEnum.Windows10:
                    return Windows11;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
