/*
 * One-way converter that shows an element only when the bound ActivateMode is Secondary and
 * otherwise hides it. Hidden keeps the element's layout space, and the bound value must be an
 * ActivateMode.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public class SecondaryFrameVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (ActivateMode)value == ActivateMode.Secondary ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
