/*
 * Defines an attached bool property IsLookingAt, read and written on any WPF element through the
 * static accessors.
 */
using System.Windows;

namespace Tobii.JalmeTro.Interaction.UI.Common.Interactivity
{
    public static class WpfExtentions
    {
        /// <summary>
        /// Defaults to false; Inherits passes a value set on a parent down to its descendants, and
        /// AffectsRender redraws on change.
        /// </summary>
        public static readonly DependencyProperty IsLookingAtProperty =
            DependencyProperty.RegisterAttached("IsLookingAt", typeof (bool), typeof (WpfExtentions),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsLookingAt(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLookingAtProperty);
        }

        public static void SetIsLookingAt(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLookingAtProperty, value);
        }
    }
}
