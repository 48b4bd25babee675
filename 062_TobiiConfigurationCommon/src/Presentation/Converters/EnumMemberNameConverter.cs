/*
 * Translates between values and display names using the value/name pairs in Items. Convert looks
 * up each value by Value and returns its DisplayName, and ConvertBack looks up a DisplayName and
 * returns its Value. Both use Equals and take the first matching entry, and input with no match
 * gives null.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Tobii.Configuration.Common.Presentation.Converters
{
    public class EnumMemberNameConverter : IValueConverter
    {
        private ObservableCollection<EnumConverterItem> _items = new ObservableCollection<EnumConverterItem>();

        public ObservableCollection<EnumConverterItem> Items => _items;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (value.GetType().IsArray)
            {
                var values = value as Array;
                // An array becomes a List of names in the array's order, with null for each
                // element that has no entry.
                return (from object item in values select GetDisplayName(item)).ToList();
            }

            return GetDisplayName(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            return (from x in Items where value.Equals(x.DisplayName) select x.Value).FirstOrDefault();
        }

        private string GetDisplayName(object value)
        {
            return (from x in Items where value.Equals(x.Value) select x.DisplayName).FirstOrDefault();
        }
    }

    /// <summary>
    /// DisplayName is a dependency property, so it can take bindings or resource references; Value
    /// is a plain property.
    /// </summary>
    public class EnumConverterItem : System.Windows.DependencyObject
    {
        public static readonly System.Windows.DependencyProperty DisplayNameProperty =
            System.Windows.DependencyProperty.Register("DisplayName", typeof(string), typeof(EnumConverterItem));

        public object Value { get; set; }

        public string DisplayName
        {
            get => (string) GetValue(DisplayNameProperty);
            set => SetValue(DisplayNameProperty, value);
        }
    }
}
