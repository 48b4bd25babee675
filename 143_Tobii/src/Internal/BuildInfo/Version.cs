namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Version number of current binary.
    ///
    /// The version number has two parts; the public and private revision number. 
    /// The private one is used for interim revisions (release and developer builds) 
    /// and the public one for customer revisions (release builds)
    /// </summary>
    internal static class VersionInfo
    {
        /// <summary>
        /// Major revision number.
        /// </summary>
        public const string Major = "1";

        /// <summary>
        /// Minor revision number.
        /// </summary>
        public const string Minor = "1";

        /// <summary>
        /// Release revision number.
        /// </summary>
        public const string Release = "7";
            
        /// <summary>
        /// Build number.
        /// </summary>
        public const string Build = "911";

        /// <summary>
        /// Version prefix (used for example in "UCON-7.10.1" where "UCON" is the prefix and "7.10.1" is the build number.
        /// </summary>
        public const string Prefix = @"";

        /// <summary>
        /// Version postfix (used for example in "UCON-7.10.1 BETA1" where "UCON" is the prefix, "7.10.1" is the build number 
        /// and "BETA1" is the postfix.
        /// </summary>
        public const string Postfix = @"";

        /// <summary>
        /// Build date.
        /// </summary>
        public const string BuildDate = @"2020-10-14";

        /// <summary>
        /// Build time.
        /// </summary>
        public const string BuildTime = @"15:40";

        /// <summary>
        /// Source control revision number.
        /// </summary>
        public const string RevisionNumber = @"df1c908a9fdff920b881b75a65c389133efd9576";

        /// <summary>
        /// Source control change list number.
        /// </summary>
        public const string ChangeList = @"df1c908a9fdff920b881b75a65c389133efd9576";

        /// <summary>
        /// Build machine platform (Win32/x64).
        /// </summary>
        public const string Platform = @"x86";

        /// <summary>
        /// Build configuration (Debug, Release).
        /// </summary>
        public const string Configuration = @"Release";

        /// <summary>
        /// Developer build revision.
        ///
        /// A developer build will have the build number set to "DeveloperBuildRevision".
        /// </summary>
        public const string DeveloperBuildRevision = @"65534";

        /// <summary>
        /// Build name (e.g. "UCON-7.10.1").
        /// </summary>
        public const string BuildName = @"1.1.7.911";

        /// <summary>
        /// Gets the product revision number, e.g. "7.1.3".
        /// </summary>
        /// <value>
        /// The product revision number.
        /// </value>
        public static string BuildNumber
        {
            get
            {
                var format = CultureInfo.InvariantCulture;
                // Invariant culture keeps the dots and digits the same on every machine locale,
                // e.g. Major "1", Minor "1", Release "7" always give "1.1.7".
                return string.Format(format, @"{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        /// <summary>
        /// Gets the binary version number. Used when building the binaries.
        /// </summary>
        /// <value>
        /// The product version number.
        /// </value>
        public static string AssemblyVersion
        {
            get
            {
                // Only major, minor and release reach the assembly version, so "1.1.7" stays the
                // same from one build number to the next.
                return BuildNumber;
            }
        }

        /// <summary>
        /// Gets full build number (i.e. the major-minor-relase-build).
        /// 
        /// There build number might look like: 1.4.2.0
        /// </summary>
        /// <value>
        /// The product full build number.
        /// </value>
        public static string FullBuildNumber
        {
            get
            {
                var format = CultureInfo.InvariantCulture;
                return string.Format(format, @"{0}.{1}", BuildNumber, Build);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a developer build.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this is a developer build; otherwise, <c>false</c>.
        /// </value>
        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal string comparison, so only the exact text "65534" counts; with Build
                // "911" this is false.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public static string Version
        {
            get
            {
                // Same three-part value as BuildNumber, not the four-part FullBuildNumber.
                return BuildNumber;
            }
        }
    }

    /// <summary>
    /// Information regarding the company that holds the copyrights of the binaries.
    /// </summary>
    internal static class CompanyInfo
    {
        /// <summary>
        /// Name of company (e.g. as used in the copyright string).
        /// </summary>
        public const string Company = @"Tobii AB";

        /// <summary>
        /// Copyright range (e.g. "2012-2014").
        /// </summary>
        public const string CopyrightRange = @"2011-2014"; // NOSONAR

        /// <summary>
        /// Gets the copyright string shown in info dialogs and the command line on syntax errors if the emitSyntax
        /// parameter is passed.
        /// </summary>
        /// <value>
        /// The copyright info.
        /// </value>
        public static string Copyright
        {
            get
            {
                var format = CultureInfo.InvariantCulture;
                return string.Format(format, @"Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
