using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    /// <summary>
    /// Information about the company owning the code base.
    /// </summary>
    internal static class CompanyInfo
    {
        /// <summary>
        /// The name of the company.
        /// </summary>
        public const string Company = "Tobii AB";
        
        /// <summary>
        /// The copyright range string to use in copyright messages, e.g. "2010-2013"
        /// </summary>
        public const string CopyrightRange = "2010-2013";

        /// <summary>
        /// The copyright string used in source code and apps, generated from <see cref="Company"/> and <see cref="CopyrightRange"/>.
        /// </summary>
        /// <value>
        /// The copyright string, e.g. "Copyright Tobii AB 2010-2013"
        /// </value>
        public static string Copyright
        {
            get { return String.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
