/*
 * One-way binding converter that maps a name to an icon resource. It appends "Icon" to the name
 * and looks the key up in the assigned ResourceDictionary. It returns null when the name is
 * missing or empty, or when there is no such key.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZalreRia.WindowsControl.Settings.Views.Converters
{
    public class StringToIconConverter : IValueConverter
    {
        public ResourceDictionary ResourceDictionary { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var iconNameBase = value as string;
            if (string.IsNullOrEmpty(iconNameBase))
            {
                return null;
            }

            var iconKeyName = iconNameBase + "Icon";
            // ResourceDictionary must be set before a non-empty value arrives; for "Keyboard" the
            // key looked up is "KeyboardIcon".
            if (!ResourceDictionary.Contains(iconKeyName))
            {
                return null;
            }

            return ResourceDictionary[iconKeyName];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
