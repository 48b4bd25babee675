/*
 * Answers whether the running Windows is at or above, or at or below, a given release.
 * GetRunningOsVersion asks ntdll's RtlGetVersion for the version. The comparison helpers then
 * order versions by major, minor, service pack and build, and the first field that differs
 * decides. "Or lower" is tested as strictly below the next listed release, so every build of a
 * release counts as that release. Both public checks return false when the OS query fails.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public sealed class EnvironmentHelper : IEnvironmentHelper
    {
        private readonly NtdllFacade _ntdllFacade;

        public EnvironmentHelper(NtdllFacade ntdllFacade)
        {
            _ntdllFacade = ntdllFacade;
        }

        /// <summary>
        /// Example: a running 10.0 build 19045 checked against Windows11 (10, 0, 0, 22000) ties on
        /// major, minor and service pack. Build 19045 is below 22000, so the result is false.
        /// </summary>
        public bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion)
        {
            if (!GetRunningOsVersion(out var osInfo))
            {
                return false;
            }

            return CheckIfRunningOSVersionIsGreaterOrEqual(osInfo, FromEnumToWindowsVersion(windowsVersion));
        }

        /// <summary>
        /// Example: Windows8 maps to the Windows10 bound, and 6.3 (Windows 8.1) is below 10.0, so
        /// the result is true. Windows11 has no next release and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion)
        {
            if (!GetRunningOsVersion(out var osInfo))
            {
                return false;
            }

            return CheckIfRunningOSVersionIsLess(osInfo, FromEnumToNextWindowsVersion(windowsVersion));
        }

        private bool GetRunningOsVersion(out WinApi.OsVersionInfoEx osVersionInfo)
        {
            // RtlGetVersion requires the size field to hold the structure size before the call.
            osVersionInfo = new WinApi.OsVersionInfoEx { OsVersionInfoSize = Marshal.SizeOf(typeof(WinApi.OsVersionInfoEx)) };
            // A nonzero NTSTATUS means failure; 0 is STATUS_SUCCESS.
            if (_ntdllFacade.RtlGetVersion(ref osVersionInfo) != 0)
            {
                return false;
            }

            return true;
        }

        private bool CheckIfRunningOSVersionIsGreaterOrEqual(WinApi.OsVersionInfoEx runningOsVersion, WindowsVersion windowsVersion)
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

            // When all four fields are equal, the result counts as greater-or-equal.
            return true;
        }

        private bool CheckIfRunningOSVersionIsLess(WinApi.OsVersionInfoEx runningOsVersion, WindowsVersion windowsVersion)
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

            // Equal versions are not less, which keeps the upper bound exclusive.
            return false;
        }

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
                    // An enum value with no mapping throws instead of being compared against some
                    // default version.
                    throw new ArgumentOutOfRangeException();
            }
        }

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
                    // Windows11 ends up here because no later release is defined.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static WindowsVersion Windows7
        {
            get { return new WindowsVersion(6, 1, 0, 0); }
        }

        private static WindowsVersion Windows7SP1
        {
            get { return new WindowsVersion(6, 1, 1, 0); }
        }

        private static WindowsVersion Windows8
        {
            get { return new WindowsVersion(6, 2, 0, 0); }
        }

        private static WindowsVersion Windows8Point1
        {
            get { return new WindowsVersion(6, 3, 0, 0); }
        }

        /// <summary>
        /// Windows 10 and 11 share 10.0 and differ only by build, so the build number alone
        /// separates them.
        /// </summary>
        private static WindowsVersion Windows10
        {
            get { return new WindowsVersion(10, 0, 0, 10240); }
        }
        
        private static WindowsVersion Windows11
        {
            get { return new WindowsVersion(10, 0, 0, 22000); }
        }
    }
}
