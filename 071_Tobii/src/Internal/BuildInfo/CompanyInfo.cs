namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    /// <summary>
    /// Represents company related values.
    /// </summary>
    internal static class CompanyInfo
    {
        /// <summary>
        /// The maker of the product.
        /// </summary>
        public const string Company = "Tobii AB";

        /// <summary>
        /// Copyright range (period).
        /// </summary>
        public const string CopyrightRange = "2010-2013";

        /// <summary>
        /// The copyright statement.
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
