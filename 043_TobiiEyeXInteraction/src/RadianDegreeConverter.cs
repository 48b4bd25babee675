/*
 * WPF value converter between radians (source) and degrees (target). Both directions return 0.0
 * whenever the requested target type is not double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tobii.EyeX.Interaction
{
    public class RadianDegreeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                return 0.0;
            }

            // Example: Math.PI gives 180.0. The value must be a boxed double, or the unboxing cast
            // throws InvalidCastException.
            return (double)value / Math.PI * 180.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                return 0.0;
            }

            // Example: 90.0 degrees gives Math.PI / 2, about 1.5708 radians.
            return (double)value / 180.0 * Math.PI;
        }
    }
}
