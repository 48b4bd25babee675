/*
 * Answers Windows version questions through VerifyVersionInfo, and expands both environment
 * variables and a custom documents token in paths. Each version property passes a WindowsVersion's
 * major, minor and service pack numbers to one private check. GetOsName runs those properties from
 * newest to oldest and returns the first match. All version checks share one Kernel32Facade
 * instance, which is created when the type initializes.
 */
using System;
using System.Net.Cache;
using System.Net.Sockets;
using System.Management;

using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Service.TemporaryCommon
{
    public static class EnvironmentHelper
    {
        public const string MYDOCUMENTS = "%MYDOCUMENTS%";

        public static bool IsWindows10OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows10);
        public static bool IsWindows8Point1OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows8Point1);
        public static bool IsWindows8OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows8);
        public static bool IsWindows7SP1OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows7SP1);
        public static bool IsWindows7OrHigher => IsWindowsVersionOrHigher(WindowsVersion.Windows7);

        public static bool IsWindowsVersionOrHigher(WindowsVersion windowsVersion)
        {
            return IsWindowsVersionOrHigher(windowsVersion.Major, windowsVersion.Minor, windowsVersion.ServicePack);
        }

        private static bool IsWindowsVersionOrHigher(int major, int minor, short servicepack)
        {
            Tech.NETCommon.Interop.WinApi.OsVersionInfoEx osVersionInfoExLocal = new Tech.NETCommon.Interop.WinApi.OsVersionInfoEx();
            // Starting from an empty mask of 0, each nested call adds one GreaterOrEqual
            // condition, so all three fields are tested as minimums.
            ulong VersionConditionMask = Kernel32.VerSetConditionMask(
                Kernel32.VerSetConditionMask(
                    Kernel32.VerSetConditionMask(0,
                        Kernel32Facade.VersionTypeFlags.MajorVersion,
                        Kernel32Facade.VersionConditionalFlags.GreaterOrEqual
                    ),
                    Kernel32Facade.VersionTypeFlags.MinorVersion,
                    Kernel32Facade.VersionConditionalFlags.GreaterOrEqual
                ),
                Kernel32Facade.VersionTypeFlags.ServicePackMajor,
                Kernel32Facade.VersionConditionalFlags.GreaterOrEqual);

            osVersionInfoExLocal.MajorVersion = major;
            osVersionInfoExLocal.MinorVersion = minor;
            osVersionInfoExLocal.ServicePackMajor = servicepack;

            // The type flags name the struct fields to compare; they match the three fields set
            // above and the three conditions in the mask.
            return Kernel32.VerifyVersionInfo(
                ref osVersionInfoExLocal,
                Kernel32Facade.VersionTypeFlags.MajorVersion | Kernel32Facade.VersionTypeFlags.MinorVersion | Kernel32Facade.VersionTypeFlags.ServicePackMajor,
                VersionConditionMask);
        }

        /// <summary>
        /// Although declared after the methods, this static field is initialized before any static
        /// method here runs.
        /// </summary>
        private static readonly Kernel32Facade Kernel32 = new Kernel32();

        /// <summary>
        /// Shell variables are expanded first, and then every %MYDOCUMENTS% becomes the user's
        /// Documents folder; for example, %MYDOCUMENTS%\x becomes that folder followed by \x. The
        /// first step leaves unknown %NAME% tokens unchanged, so the token survives to the Replace
        /// unless a variable with that name exists.
        /// </summary>
        public static string ExpandEnvironmentVariables(string path)
        {
            // First expand shell stuff
            path = Environment.ExpandEnvironmentVariables(path);

            string personalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            path = path.Replace(EnvironmentHelper.MYDOCUMENTS, personalPath);

            return path;
        }

        /// <summary>
        /// Each property is an at-least test, so a Windows 10 machine also passes every older
        /// check; that is why the newest version is tested first. Anything below Windows 7 falls
        /// through to Unknown with the raw version.
        /// </summary>
        public static string GetOsName()
        {
            if (IsWindows10OrHigher)
                return "Windows 10";

            if (IsWindows8Point1OrHigher)
                return "Windows 8.1";

            if (IsWindows8OrHigher)
                return "Windows 8";

            if (IsWindows7SP1OrHigher)
                return "Windows 7 SP1";

            if (IsWindows7OrHigher)
                return "Windows 7";

            return string.Format("Unknown ({0})", Environment.OSVersion.Version);
        }
    }
}
