/*
 * Holds build metadata as string constants and derives version strings from them; BuildNumber
 * joins Major, Minor and Release, and the other version properties reuse it.
 */
using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
	internal static class VersionInfo
	{
		public const string Prefix = "";
		public const string Major = "1";
		public const string Minor = "0";
		public const string Release = "0";
		public const string Build = "295";
		public const string Postfix = "";
		public const string RevisionNumber = "0";
		public const string ChangeList = "0";
		public const string BuildDate = "2017-08-15";
		public const string BuildTime = "11:36";
		public const string Platform = "x86";
		public const string Configuration = "Release";
		public const string DeveloperBuildRevision = "65534";
		public const string BuildName = "1.0.0.295";

		public static string BuildNumber
		{
			// Invariant culture keeps the dot-joined output the same on every machine; with the
			// current constants this yields 1.0.0.
			get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
		}

		public static string AssemblyVersion
		{
			get { return BuildNumber; }
		}

		public static string FullBuildNumber
		{
			get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
		}

		public static bool IsDeveloperBuild
		{
			// Compares the two strings ordinally; 295 differs from 65534, so this is false as
			// built.
			get { return Build.Equals(DeveloperBuildRevision); }
		}

		public static string Version
		{
			get { return BuildNumber; }
		}

	}
}
