namespace Tobii.Internal.BuildInfo
{
	using System;
	using System.Globalization;

	/// <summary>Holds the current TEC version.</summary>
	/// <remarks>
	/// Reusable code. Include in your component building system with
	/// pre- or manual generating of updated child 'Info' classes. Then sync into version control.
	/// </remarks>
	internal static class VersionInfo
	{
		// <BUILD_INFO_NUMBERING>

		/// <summary>Major release number.</summary>
		/// <seealso cref="Release"/>
		/// </para>Signifies functional integrity.</para>
		public const String Major = "1";

		/// <summary>Feature complete number.</summary>
		/// <seealso cref="Release"/>
		/// </para>Signifies functional integrity.</para>
		public const String Minor = "4";

		/// <summary>Feature complete number.</summary>
		/// <seealso cref="Build"/>
		/// </para>Signifies functional integrity.</para>
		public const String Release = "3";

		/// <summary>Continuous incremental build number.</summary>
		/// </para>Signifies functional integrity and traceability.</para>
		public const String Build = "274";

		/// <summary>Optional to give the version an extra context.</summary>
		public const String Prefix = "";

		/// <summary>Optional to give the version an extra context.</summary>
		public const String Postfix = "";

		/// <summary>
		/// Global build number used by API clients and Applications.
		/// E.g.: 1.0.255
		/// </summary>
		public static String BuildNumber { get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); } }

		/// <summary>Full build number for internal versioning. E.g.: 1.0.255.2323</summary>
		public static String AssemblyVersion { get { return BuildNumber; } }

		/// <summary>Full build number for internal versioning. E.g.: 1.0.255.2323</summary>
		public static String FullBuildNumber { get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); } }

		// </BUILD_INFO_NUMBERING>

		/// <summary>Current Version string. E.g.: 1.0.255</summary>
		public static String Version { get { return BuildNumber; } }

		/// <summary>Date of the build.</summary>
		public const String BuildDate = "2016-07-06";

		/// <summary>Time of the build.</summary>
		public const String BuildTime = "17:46";

		/// <summary>
		/// A unique revision number. E.g.: SVN revision number.
		/// </summary>
		public const String RevisionNumber = "12ca4d3ea1ef5171b97961b641568830ebf4e1dd";

		/// <summary>A unique change list number. E.g.: SVN revision number.</summary>
		/// <remarks>
		/// Must be extended with full path in source control, where applicable.
		/// E.g.: $Id: version.cs 182.32 2010-11-12 22:11:09 $
		/// E.g.: $Id: version.cs 12ca4d3ea1ef5171b97961b641568830ebf4e1dd 2010-11-12 22:11:09 $
		/// </remarks>
		public const String ChangeList = "12ca4d3ea1ef5171b97961b641568830ebf4e1dd";

		/// <summary>Build platform name. E.g.: "x86"</summary>
		public const String Platform = "x86";

		/// <summary>Build configuration. E.g.: "Release" or "Debug"</summary>
		public const String Configuration = "Release";

		/// <summary>Value for the Build member indicating that this is a developer build.</summary>
		public const String DeveloperBuildRevision = "65534";

		/// <summary>Revision number to identify developer builds created after this version.</summary>
		/// <remarks>Overridden by build systems with a real revision number.</remarks>
		public static Boolean IsDeveloperBuild { get { return Build.Equals(DeveloperBuildRevision); } }

		/// <summary>
		/// The build name.
		/// </summary>
		public const String BuildName = "1.4.3.274";
	}

	/// <summary>Holds copyright context about the current TEC build.</summary>
	/// <remarks>
	/// Reusable code. Include in your component building system with
	/// pre- or manual generating of updated child 'Info' classes. Then sync into version control.
	/// </remarks>
	internal static class CompanyInfo
	{
		/// <summary>Name of the company.</summary>
		/// <remarks>
		/// Must be updated in new company branches and should never
		/// be changed in internal factories.
		/// </remarks>
		public const String Company = "Tobii AB";

		/// <summary>
		/// The range in which the Copyright spans. For Example:
		/// 2010-2013
		/// </summary>
		public const String CopyrightRange = "2010-2013";

		/// <summary>
		/// Gets the legal copyright string, made of the company name and the copyright range.
		/// </summary>
		public static String Copyright { get { return String.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); } }
	}
}
