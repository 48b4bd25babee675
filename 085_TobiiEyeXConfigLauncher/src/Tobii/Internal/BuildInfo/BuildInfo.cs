namespace Tobii.Internal.BuildInfo
{
	using System.Globalization;

	/// <summary>
	/// Version information for a package file (file/product/assembly versions).
	/// </summary>
	internal static class VersionInfo
	{
		public const string Major = "1";
		public const string Minor = "19";
		public const string Release = "0";
		public const string Build = "8005";

		public const string Prefix = "";
		public const string Postfix = "";

		public const string BuildDate = "2017-04-06";
		public const string BuildTime = "10:19";

		public const string RevisionNumber = "4a33c039021c71f6d78582a4a7edef22c12a5231";
		public const string ChangeList = "4a33c039021c71f6d78582a4a7edef22c12a5231";
		public const string Platform = "Win32";
		public const string Configuration = "Release";
		public const string DeveloperBuildRevision = "65534";
		/// <summary>
		/// A literal kept separately from the parts above; it equals FullBuildNumber only while
		/// both are updated together.
		/// </summary>
		public const string BuildName = "1.19.0.8005";

		public static string BuildNumber
		{
			get
			{
				// With the current constants this gives "1.19.0".
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
			}
		}

		public static string AssemblyVersion
		{
			get { return BuildNumber; }
		}

		public static string FullBuildNumber
		{
			get
			{
				// With the current constants this gives "1.19.0.8005".
				return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
			}
		}

		public static bool IsDeveloperBuild
		{
			// Ordinal string comparison; with Build "8005" and DeveloperBuildRevision "65534" this
			// is false.
			get { return Build.Equals(DeveloperBuildRevision); }
		}

		public static string Version
		{
			get { return BuildNumber; }
		}
	}

	internal static class CompanyInfo
	{
		/// <summary>
		/// Name of the company.
		/// </summary>
		public const string Company = "Tobii AB";

		/// <summary>
		/// Year range for the Copyright.
		/// </summary>
		public const string CopyrightRange = "2010-2013";

		/// <summary>
		/// Gets copyright.
		/// </summary>
		public static string Copyright
		{
			get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
		}
	}
}
