using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
	/// <summary>
	/// Automatically generated class, do not edit!
	/// </summary>
	internal static class VersionInfo
    {
		public const string Major                 = "2";
		public const string Minor                 = "4";
		public const string Release               = "1";
		public const string Build                 = "3694";
		public const string Prefix                = "";
		public const string Postfix               = "";

		public const string BuildDate             = "2016-10-14";
		public const string BuildTime             = "10:57";

        public const string RevisionNumber        = "18b430c7c1fa5dca32446c86ef593220371d5ede";
        public const string ChangeList            = "18b430c7c1fa5dca32446c86ef593220371d5ede";

        public const string Platform              = "x86";
        public const string Configuration         = "Release";

        
        public const string DeveloperBuildRevision = "65534" ;

        public const string BuildName = "2.4.1.3694";

        public static string BuildNumber
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}",
                    new object[] { Major, Minor, Release });
            }
        }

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
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}",
                    new object[] { BuildNumber, Build }); 
            }
        }

        public static bool IsDeveloperBuild
        {
            get
            {
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        /// <summary>
        /// This property was formerly named Version, but now the build number is comprised of a  MMM.mmm.rrr.bbbb-style string (major, minor, release, build), so the name has been changed to BuildNumber.
        /// </summary>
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
        public const string CopyrightRange = "2015";

        public static string Copyright
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}",
                    new object[] { Company, CopyrightRange });
            }
        }
    }
}
