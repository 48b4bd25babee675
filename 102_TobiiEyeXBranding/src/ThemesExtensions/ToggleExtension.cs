/*
 * Supplies attached on and off label strings for toggle templates. The defaults are "ON" and
 * "OFF".
 */
using System.Windows;

namespace Tobii.EyeX.Branding.ThemesExtensions
{
    public static class ToggleExtension
    {
        /// <summary>
        /// Because of Inherits, a value set on a container flows down to the toggles inside it,
        /// unless one of them overrides it.
        /// </summary>
        public static readonly DependencyProperty IsOnTextProperty =
            DependencyProperty.RegisterAttached("IsOnText", typeof (string), typeof (ToggleExtension),
                new FrameworkPropertyMetadata("ON", FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        public static string GetIsOnText(DependencyObject obj)
        {
            return (string)obj.GetValue(IsOnTextProperty);
        }

        public static void SetIsOnText(DependencyObject obj, string value)
        {
            obj.SetValue(IsOnTextProperty, value);
        }

        /// <summary>
        /// This uses the same inheritance and re-render options as IsOnText, so one value set on a
        /// container relabels every toggle below it.
        /// </summary>
        public static readonly DependencyProperty IsOffTextProperty =
            DependencyProperty.RegisterAttached("IsOffText", typeof (string), typeof (ToggleExtension),
                new FrameworkPropertyMetadata("OFF", FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        public static string GetIsOffText(DependencyObject obj)
        {
            return (string)obj.GetValue(IsOffTextProperty);
        }

        public static void SetIsOffText(DependencyObject obj, string value)
        {
            obj.SetValue(IsOffTextProperty, value);
        }
    }
}
