using System;
using System.Globalization;
using System.Web;

namespace Tobii.Statistics.Client.Common
{
    public class ValueConverter
    {
        /// <summary>
        /// The external protocol does agree to format floats with 'MachinePrecision' precision.
        /// Our default precision will only be 3 digits.
        /// </summary>
        /// <param name="paramter">Parameter to convert to string</param>
        /// <returns></returns>
        public string Convert(object paramter)
        {
            // A null argument is written as the literal text null, so it stays distinguishable
            // from an empty string.
            var arg = paramter ?? "null";
            string str = "";
            // Magnitudes above 0.1 are cut to three decimals, e.g. 3.14159 becomes 3.142; smaller
            // values keep full precision so 0.00042 is not rounded to 0.
            if (arg is decimal || arg is double || arg is float)
                str = Math.Abs(System.Convert.ToDouble(arg)) > 0.1 ? String.Format(CultureInfo.InvariantCulture, "{0:0.###}", arg) : String.Format(CultureInfo.InvariantCulture, "{0}", arg);
            else
            {
                str = arg.ToString();
            }

            // URL-encoding keeps commas and line breaks in values from breaking the
            // comma-separated line format.
            return HttpUtility.UrlEncode(str);
        }   
    }
}
