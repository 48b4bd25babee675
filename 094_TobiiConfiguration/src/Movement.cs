/*
 * Defines an attached bool property, IsMoving, with a default of false, and static accessors that
 * read and write it on any UIElement.
 */
using System.Windows;

namespace Tobii.Configuration
{
    internal class Movement
    {
        public static void SetIsMoving(UIElement element, bool value)
        {
            element.SetValue(IsMovingProperty, value);
        }

        public static bool GetIsMoving(UIElement element)
        {
            return (bool)element.GetValue(IsMovingProperty);
        }

        public static readonly DependencyProperty IsMovingProperty = DependencyProperty.RegisterAttached(
            "IsMoving", typeof(bool), typeof(Movement), new PropertyMetadata(false));
    }
}
