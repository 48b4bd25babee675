namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    /// <summary>
    /// This class contains information about the company, this class specific the
    /// Production release formats.
    /// </summary>
    internal static class CompanyInfo
    {
        /// <summary>
        /// Value inserted into the 'Company' field of the AssemblyInfo.
        /// </summary>
        public const string Company = "Tobii AB";

        /// <summary>
        /// Value inserted into the 'Copyright' field of the AssemblyInfo.
        /// </summary>
        public const string CopyrightRange = "2011-2014";

        /// <summary>
        /// Gets the copyright info using predefined fields.
        /// </summary>
        public static string Copyright
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
