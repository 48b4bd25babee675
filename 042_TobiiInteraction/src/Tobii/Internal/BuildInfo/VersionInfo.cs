/*
 * Holds build constants and derives version strings from them: BuildNumber joins major, minor and
 * release, and other properties reuse it.
 */
using System;

namespace Tobii.Internal.BuildInfo
{
	internal static class VersionInfo
	{
		public const string Major = "0";
		public const string Minor = "7";
		public const string Release = "13";
		public const string Build = "460";

		public const string Prefix = "";
		public const string Postfix = "";

		public static string BuildNumber
		{
			// InvariantCulture keeps the format independent of the machine's locale.
			get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
		}

		public const string BuildDate = "2018-10-26";
		public const string BuildTime = "14:27";

		public const string RevisionNumber = "d829d44e69fd5ef58f12d5d9d9bbc80c786b223f";
		public const string ChangeList = "d829d44e69fd5ef58f12d5d9d9bbc80c786b223f";

		public const string Platform = "AnyCPU";
		public const string Configuration = "Release";
		public const string DeveloperBuildRevision = "65534";

		public static string AssemblyVersion
		{
			get
			{
				return BuildNumber;
			}
		}
		public static string FullBuildNumber
		{
			get
			{
				// Appends the build constant to BuildNumber, giving four dot-separated parts.
				return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
			}
		}
		public static bool IsDeveloperBuild
		{
			// A developer build is detected when the build constant equals the reserved developer
			// revision, compared ordinally as strings.
			get { return Build.Equals(DeveloperBuildRevision); }
		}

		public const string BuildName = "0.7.13.460";


		[Obsolete("Version is deprecated, please use BuildNumber instead.")]
		public static string Version
		{
			// Kept as an alias that returns the same value as BuildNumber.
			get { return BuildNumber; }
		}
	}
}
