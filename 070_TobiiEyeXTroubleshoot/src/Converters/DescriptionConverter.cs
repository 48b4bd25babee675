/*
 * Multi-binding converter that turns a scanning step and a peripheral flag into that step's
 * localized description through ScanningStepsExtensions.GetDescription. Conversion runs one way
 * only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Tobii.EyeX.Troubleshoot.Extensions;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Converters
{
    public class DescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unresolved bindings supply UnsetValue, and returning DoNothing keeps the target's
            // current text instead of blanking it until both values arrive.
            if (values.Length != 2 || values.Any(value => value == DependencyProperty.UnsetValue))
                return Binding.DoNothing;

            if (!(values[0] is ScanningSteps) || !(values[1] is bool))
                return Binding.DoNothing;

            var step = (ScanningSteps) values[0];
            var isPeripheral = (bool) values[1];

            return ScanningStepsExtensions.GetDescription(step, isPeripheral);
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
