using System;
using System.Globalization;
using System.Windows.Data;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// A position or width given as a fraction of the width (first value) in pixels of that width
    /// (second value).
    /// </summary>
    public class NormalizedToPixelsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is double normalized) || !(values[1] is double width))
            {
                return 0.0;
            }
            return normalized * width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
