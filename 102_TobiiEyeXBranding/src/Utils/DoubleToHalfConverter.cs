/*
 * A one-way binding converter that halves a double, for example 100 to 50. Non-double and NaN
 * input give 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tobii.EyeX.Branding.Utils
{
    public class DoubleToHalfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
                return 0.0;

            var val = (double) value;
            if (double.IsNaN(val))
                return 0.0;

            return val/2;
        }

        /// <summary>
        /// Throws, so the converter may only be used in bindings that never convert back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
