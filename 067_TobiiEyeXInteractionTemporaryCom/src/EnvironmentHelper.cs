using System;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
	/// <summary>
	/// Contain (static) helper methods for environment variable functionality.
	/// </summary>
	public static class EnvironmentHelper
	{
		/// <summary>
		/// Contains an environment variable used to get the current user's My documents folder.
		/// </summary>
		public const string MYDOCUMENTS = "%MYDOCUMENTS%";

		/// <summary>
		/// A single shared instance is used by every version check in this class.
		/// </summary>
		private static readonly Kernel32Facade Kernel32 = new Kernel32();

		/// <summary>
		/// Gets a value indicating whether this Windows instance is equal to or higher than Windows 10.
		/// </summary>
		public static bool IsWindows10OrHigher
		{
			get { return IsWindowsVersionOrHigher(WindowsVersion.Windows10); }
		}

		/// <summary>
		/// Gets a value indicating whether this Windows instance is equal to or higher than Windows 8.1.
		/// </summary>
		public static bool IsWindows8Point1OrHigher
		{
			get { return IsWindowsVersionOrHigher(WindowsVersion.Windows8Point1); }
		}

		/// <summary>
		/// Gets a value indicating whether this Windows instance is equal to or higher than Windows 8.
		/// </summary>
		public static bool IsWindows8OrHigher
		{
			get { return IsWindowsVersionOrHigher(WindowsVersion.Windows8); }
		}

		/// <summary>
		/// Gets a value indicating whether this Windows instance is equal to or higher than Windows 7 SP1.
		/// </summary>
		public static bool IsWindows7SP1OrHigher
		{
			get { return IsWindowsVersionOrHigher(WindowsVersion.Windows7SP1); }
		}

		/// <summary>
		/// Gets a value indicating whether this Windows instance is equal to or higher than Windows 7.
		/// </summary>
		public static bool IsWindows7OrHigher
		{
			get { return IsWindowsVersionOrHigher(WindowsVersion.Windows7); }
		}

		/// <summary>
		/// Determines the whether Windows version equals or is greater than the specified Windows version.
		/// </summary>
		/// <param name="windowsVersion">The Windows version.</param>
		/// <returns><c>true</c> if the current Windows version equals or is greater than <c>windowsVersion</c>, <c>false</c> otherwise.</returns>
		public static bool IsWindowsVersionOrHigher(WindowsVersion windowsVersion)
		{
			return IsWindowsVersionOrHigher(windowsVersion.Major, windowsVersion.Minor, windowsVersion.ServicePack);
		}

		/// <summary>
		/// Determines whether the Windows OS version equals or is greater than the specified version.
		/// </summary>
		/// <remarks>
		/// https://www.securecoding.cert.org/confluence/display/cplusplus/WIN00-CPP.+Understand+the+impact+of+Windows+versions+on+functionality
		/// </remarks>
		/// <param name="major">The major version.</param>
		/// <param name="minor">The minor version.</param>
		/// <param name="servicepack">The service pack level.</param>
		private static bool IsWindowsVersionOrHigher(int major, int minor, short servicepack)
		{
			var osVI = new Kernel32Facade.OsVersionInfoEx();
			// Each VerSetConditionMask call adds one field to the mask, starting from 0. The mask
			// and the flags passed to VerifyVersionInfo must name the same three fields, or a
			// field is left out of the test.
			var cond = Kernel32.VerSetConditionMask(
					Kernel32.VerSetConditionMask(
							Kernel32.VerSetConditionMask(
									0,
									Kernel32Facade.VersionTypeFlags.VER_MAJORVERSION,
									Kernel32Facade.VersionConditionalFlags.VER_GREATER_EQUAL),
							Kernel32Facade.VersionTypeFlags.VER_MINORVERSION,
							Kernel32Facade.VersionConditionalFlags.VER_GREATER_EQUAL),
					Kernel32Facade.VersionTypeFlags.VER_SERVICEPACKMAJOR,
					Kernel32Facade.VersionConditionalFlags.VER_GREATER_EQUAL);

			// Initialize the OSVERSIONINFOEX structure.
			osVI.MajorVersion = major;
			osVI.MinorVersion = minor;
			// Only the major service pack level is compared; the minor level in the structure is
			// left at its default.
			osVI.ServicePackMajor = servicepack;

			// VerifyVersionInfo compares major, minor and service pack together in order. For
			// example, 6.1 SP1 passes a 6.1 SP0 request and fails a 6.2 request.
			return Kernel32.VerifyVersionInfo(ref osVI,
					Kernel32Facade.VersionTypeFlags.VER_MAJORVERSION
					| Kernel32Facade.VersionTypeFlags.VER_MINORVERSION
					| Kernel32Facade.VersionTypeFlags.VER_SERVICEPACKMAJOR, cond);
		}

		/// <summary>
		/// Expands a path containing environment variables and well known directories such as My Documents to an absolute file path.
		/// </summary>
		/// <param name="path">The path containing file paths and environment variables.</param>
		/// <returns>An absolute expanded path.</returns>
		public static string ExpandEnvironmentVariables(string path)
		{
			// First replace environment variables with values, then
			// replace well known directories with values.

			path = Environment.ExpandEnvironmentVariables(path);
			var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// This runs after environment expansion, so %MYDOCUMENTS% is still intact when it is
			// replaced, unless an environment variable with that name exists. Replace is
			// case-sensitive and replaces every occurrence.
			path = path.Replace(MYDOCUMENTS, myDocuments);
			return path;
		}

		/// <summary>
		/// Gets the OS name, i.e. "Windows 7 SP1"
		/// </summary>
		/// <returns>The name of the OS, or "Unknown" and the version information of the environment.</returns>
		public static string GetOsName()
		{
			// Checks run from newest to oldest, so the first match is the most specific name.
			// Moving an older check above a newer one would make every later Windows version
			// report as that older one.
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
			// Any OS older than Windows 7 falls through to here. The runtime version is shown
			// instead of a name, for example "Unknown (6.0.6002.0)".
			return string.Format("Unknown ({0})", Environment.OSVersion.Version);
		}
	}
}
