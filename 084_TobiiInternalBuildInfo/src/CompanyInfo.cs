namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    /// <summary>
    /// Class with static const fields used when building the application in continuous integration server.
    /// </summary>
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        /// <summary>
        /// Gets the verbose copyright notice.
        /// </summary>
        public static string Copyright
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
