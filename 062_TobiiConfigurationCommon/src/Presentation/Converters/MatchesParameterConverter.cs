/*
 * Gives IsMatchValue when the bound value equals the converter parameter and DefaultValue
 * otherwise, true and false unless set; a null value gives DefaultValue, and converting back
 * always yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tobii.Configuration.Common.Presentation.Converters
{
    public class MatchesParameterConverter : IValueConverter
    {
        public MatchesParameterConverter()
        {
            DefaultValue = false;
            IsMatchValue = true;
        }

        public object DefaultValue { get; set; }
        public object IsMatchValue { get; set; }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.Equals(parameter)) return DefaultValue;

            return IsMatchValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
