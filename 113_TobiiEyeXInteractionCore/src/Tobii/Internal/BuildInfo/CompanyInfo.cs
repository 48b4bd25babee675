namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    /// <summary>
    /// Shortcut for the copyright string.
    /// </summary>
    static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2015";
        /// <summary>
        /// The text is built with the invariant culture, so it comes out the same on every system
        /// locale.
        /// </summary>
        public static string Copyright { get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); } }
    }
}
