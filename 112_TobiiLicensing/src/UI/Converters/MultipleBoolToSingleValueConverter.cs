/*
 * Combines several bound boolean values into one output for a multi-binding, using AND or OR
 * chosen by the converter parameter. The result is TrueValue or FalseValue, which default to true
 * and false but can be set to other objects. Conversion runs in one direction only.
 */
namespace Tobii.Licensing.UI.Converters
{
    using System;
    using System.Linq;
    using System.Windows.Data;

    public class MultipleBoolToSingleValueConverter : IMultiValueConverter
    {
        public MultipleBoolToSingleValueConverter()
        {
            TrueValue = true;
            FalseValue = false;
        }

        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var logicalOp = parameter as string;

            if (!(parameter is string))
            {
                throw new ArgumentException("The conversion requires a logical operation!");
            }

            // The comparison ignores case, so "and", "And" and "AND" all select AND.
            var isAndOp = logicalOp.ToUpperInvariant().Equals("AND", System.StringComparison.OrdinalIgnoreCase);
            var isOrOp = logicalOp.ToUpperInvariant().Equals("OR", System.StringComparison.OrdinalIgnoreCase);

            // An unset or non-bool value raises an exception rather than counting as false.
            if (values == null || values.Any(o => !(o is bool)))
            {
                throw new ArgumentException("An array of booleans is required!");
            }

            var flags = values.OfType<bool>().ToList();

            if (isAndOp)
            {
                // Example: [true, false] gives FalseValue under AND and TrueValue under OR; an
                // empty array gives TrueValue for AND and FalseValue for OR.
                return flags.Contains(false) ? FalseValue : TrueValue;
            }

            if (isOrOp)
            {
                return flags.Contains(true) ? TrueValue : FalseValue;
            }

            throw new ArgumentException(
                "Invalid logical operation. Must be one of the following values: AND, OR!");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
