using System;
using System.Globalization;
using System.Windows.Data;

namespace Tobii.EyeX.Common.Presentation.Converters
{
    /// <summary>
    /// A one-way converter from TSource to TTarget.
    /// </summary>
    public abstract class ValueConverterBase<TSource, TTarget> : IValueConverter
    {
        protected abstract TTarget Convert(TSource value);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TSource source ? Convert(source) : default(TTarget);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
