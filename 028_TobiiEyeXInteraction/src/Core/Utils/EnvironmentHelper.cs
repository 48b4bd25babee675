/*
 * Answers whether the running Windows is at or above, or at or below, a version picked from a
 * settings enum. The running version is read through the injected ntdll facade. It is then
 * compared field by field against fixed WindowsVersion thresholds: major, minor, service pack and
 * build, in that order. The "or lower" check uses the threshold of the next listed version and a
 * strict less-than, so it takes in every release below that next one.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Interop;

// ReSharper disable InconsistentNaming

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public sealed class EnvironmentHelper : IEnvironmentHelper
    {
        /// <summary>
        /// Each read builds a new instance. Thresholds with no build number leave it at 0, so the
        /// build check never rejects them once the higher fields tie.
        /// </summary>
        private static WindowsVersion Windows7 { get { return new WindowsVersion(6, 1, 0); } }
        private static WindowsVersion Windows7SP1 { get { return new WindowsVersion(6, 1, 1); } }
        private static WindowsVersion Windows8 { get { return new WindowsVersion(6, 2, 0); } }
        private static WindowsVersion Windows8Point1 { get { return new WindowsVersion(6, 3, 0); } }
        private static WindowsVersion Windows10 { get { return new WindowsVersion(10, 0, 0, 10240); } }
        private static WindowsVersion Windows11 { get { return new WindowsVersion(10, 0, 0, 22000); } }

        private readonly NtdllFacade _ntdllFacade;

        public EnvironmentHelper(NtdllFacade ntdllFacade)
        {
            _ntdllFacade = ntdllFacade;
        }

        /// <summary>
        /// If the OS version cannot be read, the result is false rather than an exception. The
        /// version is read before the enum is mapped, so an unknown enum value throws only when the
        /// read succeeds.
        /// </summary>
        public bool IsWindowsVersionOrHigher(Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum windowsVersion)
        {
            if (!GetRunningOsVersion(out var runningOsVersionInfo))
            {
                return false;
            }

            return CheckIfRunningOSVersionIsGreaterOrEqual(runningOsVersionInfo, FromEnumToWindowsVersion(windowsVersion));
        }

        /// <summary>
        /// For example, Windows8 maps to the Windows10 threshold (10.0, SP 0, build 10240). A
        /// running 6.3 has major 6 below 10, so it returns true. Windows11 has no next version
        /// here, so it reaches the default case and throws.
        /// </summary>
        public bool IsWindowsVersionOrLower(Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum windowsVersion)
        {
            if (!GetRunningOsVersion(out var runningOsVersionInfo))
            {
                return false;
            }

            return CheckIfRunningOSVersionIsLess(runningOsVersionInfo, FromEnumToNextWindowsVersion(windowsVersion));
        }

        /// <summary>
        /// OsVersionInfoSize must be set to the struct's marshalled size before the call, because
        /// RtlGetVersion reads it to know which layout it was given. Any nonzero status counts as
        /// failure, and the struct contents are then not used.
        /// </summary>
        private bool GetRunningOsVersion(out WinApi.OsVersionInfoEx osVersionInfo)
        {
            osVersionInfo = new WinApi.OsVersionInfoEx
            {
                OsVersionInfoSize = Marshal.SizeOf(typeof(WinApi.OsVersionInfoEx))
            };

            var status = _ntdllFacade.RtlGetVersion(ref osVersionInfo);
            if (status != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is a lexicographic comparison: the first field that differs decides, and an exact
        /// tie counts as greater-or-equal. Example: a running 10.0, SP 0, build 19045 against
        /// Windows11 (10.0, SP 0, build 22000) ties on the first three fields, then 19045 &lt;
        /// 22000 gives false.
        /// </summary>
        private bool CheckIfRunningOSVersionIsGreaterOrEqual(WinApi.OsVersionInfoEx runningOsVersion, WindowsVersion windowsVersion)
        {
            if (runningOsVersion.MajorVersion > windowsVersion.Major)
            { return true; }
            if (runningOsVersion.MajorVersion < windowsVersion.Major)
            { return false; }

            if (runningOsVersion.MinorVersion > windowsVersion.Minor)
            { return true; }
            if (runningOsVersion.MinorVersion < windowsVersion.Minor)
            { return false; }

            if (runningOsVersion.ServicePackMajor > windowsVersion.ServicePack)
            { return true; }
            if (runningOsVersion.ServicePackMajor < windowsVersion.ServicePack)
            { return false; }

            if (runningOsVersion.BuildNumber > windowsVersion.BuildNumber)
            { return true; }
            if (runningOsVersion.BuildNumber < windowsVersion.BuildNumber)
            { return false; }

            // Versions are equal
            return true;
        }

        /// <summary>
        /// This mirrors the greater-or-equal check with the signs reversed, and an exact tie
        /// returns false. Callers pass the next version's threshold, so a running OS equal to that
        /// threshold is not counted as lower.
        /// </summary>
        private bool CheckIfRunningOSVersionIsLess(WinApi.OsVersionInfoEx runningOsVersion, WindowsVersion windowsVersion)
        {
            if (runningOsVersion.MajorVersion < windowsVersion.Major)
            { return true; }
            if (runningOsVersion.MajorVersion > windowsVersion.Major)
            { return false; }

            if (runningOsVersion.MinorVersion < windowsVersion.Minor)
            { return true; }
            if (runningOsVersion.MinorVersion > windowsVersion.Minor)
            { return false; }

            if (runningOsVersion.ServicePackMajor < windowsVersion.ServicePack)
            { return true; }
            if (runningOsVersion.ServicePackMajor > windowsVersion.ServicePack)
            { return false; }

            if (runningOsVersion.BuildNumber < windowsVersion.BuildNumber)
            { return true; }
            if (runningOsVersion.BuildNumber > windowsVersion.BuildNumber)
            { return false; }

            // Versions are equal
            return false;
        }

        private static WindowsVersion FromEnumToWindowsVersion(Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum version)
        {
            switch (version)
            {
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows7: return Windows7;
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows8: return Windows8;
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows10: return Windows10;
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows11: return Windows11;
                default: throw new ArgumentOutOfRangeException();
            }
        }
        private static WindowsVersion FromEnumToNextWindowsVersion(Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum version)
        {
            switch (version)
            {
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows7: return Windows8;
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows8: return Windows10;
                case Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum.Windows10: return Windows11;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
