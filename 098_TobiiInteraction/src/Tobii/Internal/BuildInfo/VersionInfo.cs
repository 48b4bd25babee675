/*
 * Exposes build identifiers as compile-time string constants and composes them into dotted version
 * strings. BuildNumber is the base that AssemblyVersion, Version and FullBuildNumber all reuse, so
 * changing Major, Minor or Release changes all four. IsDeveloperBuild compares the Build constant
 * against a fixed revision marker.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Tobii.Internal.BuildInfo
{
    static class VersionInfo
    {
        public const string Major = "0"; 
        public const string Minor = "7"; 
        public const string Release = "13"; 
        public const string Build = "460"; 
        public const string Prefix = ""; 
        public const string Postfix = ""; 
        public const string BuildDate = "2018-10-26"; 
        public const string BuildTime = "14:27"; 
        public const string RevisionNumber = "d829d44e69fd5ef58f12d5d9d9bbc80c786b223f"; 
        public const string ChangeList = "d829d44e69fd5ef58f12d5d9d9bbc80c786b223f"; 
        public const string Platform = "AnyCPU"; 
        public const string Configuration = "Release"; 
        public const string DeveloperBuildRevision = "65534"; 
        public const string BuildName = "0.7.13.460"; 

        public static string BuildNumber
        {    
            // Formatting with the invariant culture keeps the result independent of the machine's
            // locale, giving "0.7.13" from the current constants.
            get { return string.Format((IFormatProvider) CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }

        public static string FullBuildNumber
        {
            get { return string.Format((IFormatProvider) CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // The comparison is ordinal string equality, so with Build "460" and
            // DeveloperBuildRevision "65534" this returns false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }
}
