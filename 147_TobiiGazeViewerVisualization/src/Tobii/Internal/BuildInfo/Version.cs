using System.Globalization;

namespace Tobii.Internal.BuildInfo
{   
    internal static class VersionInfo
    {           
        // Version number - MajorVersion.MinorVersion.Release
        public const string Major                 = "1";
        public const string Minor                 = "1";
        public const string Release               = "7";
        public const string Build                 = "911";
        public const string Prefix              = ""; // Alpha, Beta, RC
        public const string Postfix             = ""; // FX35, SDK
        
        public const string BuildDate             = "2020-10-14";
        public const string BuildTime             = "15:40";    
        public const string RevisionNumber        = "df1c908a9fdff920b881b75a65c389133efd9576";
        public const string ChangeList            = "df1c908a9fdff920b881b75a65c389133efd9576";
        public const string Platform              = "x86"; // x86 or Win32 or x64
        public const string Configuration         = "Release";
        
		// If we're doing a local build - revision will be replaced with this and used to avoid confusion
        public const string DeveloperBuildRevision = "65534"; // Maximum revision allowed - happens locally only

        public const string BuildName = Major + "." + Minor + "." + Release + "." + Build;

        public static string BuildNumber
        {
            get
            {
                // Invariant culture keeps the result independent of the thread's culture settings;
                // with the constants here it yields 1.1.7.
                return string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0}.{1}.{2}",
                    Major, 
                    Minor, 
                    Release);
            }
        }

        /// <summary>
        /// Reuses BuildNumber, so the assembly version string has three parts and no build field.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return BuildNumber;
            }
        }
        
        /// <summary>
        /// Appends the build field to BuildNumber, giving four dot-separated parts.
        /// </summary>
        public static string FullBuildNumber
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0}.{1}",
                    BuildNumber,
                    Build);
            }
        }
        
        // The developer build always has a high revision number - not reliable for version checks
        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal string comparison of two constants; with the values shown it is false.
                return Build.Equals(DeveloperBuildRevision);    
            }
        }

        // Format - MajorVersion.MinorVersion.Release
        public static string Version
        {
            get
            {
                return BuildNumber;
            }
        }
    }

    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2011-2014";

        /// <summary>
        /// Joins a fixed word, the company constant and the range, separated by single spaces.
        /// </summary>
        public static string Copyright
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
