/*
 * Holds build and company metadata as compile-time string constants, plus read-only properties
 * that format them with the invariant culture so the results do not depend on the machine's
 * locale. Version, AssemblyVersion and FullBuildNumber all derive from BuildNumber, and no state
 * changes at runtime.
 */
namespace Tobii.Internal.BuildInfo 
{
    using System.Globalization;
    
    internal static class VersionInfo
    {
        public const string Major = "4";
        public const string Minor = "7";
        public const string Release = "1";
        public const string Build = "969";

        public const string Prefix = "";
        public const string Postfix = "";

        public const string BuildDate = "2017-09-11";
        public const string BuildTime = "11:14";
        public const string RevisionNumber = "45c9721e59de10ab60cac726409416e2b8966cd7";
        public const string ChangeList = "45c9721e59de10ab60cac726409416e2b8966cd7";
        public const string Platform = "x86";
        public const string Configuration = "Release";

        public const string DeveloperBuildRevision = "65534";
        
        /// <summary>
        /// Built from a literal rather than from Major, Minor and Release, so it does not follow
        /// edits to those constants; with the current values it gives 4.7.1.969.
        /// </summary>
        public const string BuildName = "4.7.1" + "." + Build;

        public static string BuildNumber
        {
            get
            {
                // if Major = 1, Minor = 0 and Release = 0, then BuildNumber = 1.0.0 ...
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        public static string AssemblyVersion
        {
            get
            {
                return BuildNumber;
            }
        }

        /// <summary>
        /// Appends Build to BuildNumber, so 4.7.1 and 969 give 4.7.1.969.
        /// </summary>
        public static string FullBuildNumber
        {
            get
            {
                // ... FullBuildNumber might be 1.0.0.13140
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal string equality: Build 969 against 65534 gives false, and it is true
                // only for an exact match.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        public static string Version
        {
            get
            {
                return BuildNumber;
            }
        }
    }
}

namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;
    
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        public static string Copyright
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
