namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;
 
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
 
        /// <summary>
        /// IsDeveloperBuild compares Build against this value.
        /// </summary>
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// Joined at compile time into four parts, the same text that FullBuildNumber produces.
        /// </summary>
        public const string BuildName =  Major + "." + Minor + "." + Release + "." + Build;
 
        public static string BuildNumber
        {
            // Three parts only; for example, Major "2", Minor "5" and Release "0" give "2.5.0".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            // Leaves out the Build part.
            get { return BuildNumber; }
        }

        public static string FullBuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // Ordinal string equality is true only when Build matches the sentinel exactly.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }

    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        public static string Copyright
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
