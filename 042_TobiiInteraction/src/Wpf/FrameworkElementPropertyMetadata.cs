using System;
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// Property metadata whose change callback is called only for elements of type TElement,
    /// with the element already cast.
    /// </summary>
    public class FrameworkElementPropertyMetadata<TElement> : PropertyMetadata
        where TElement : FrameworkElement
    {
        public FrameworkElementPropertyMetadata(object defaultValue, Action<TElement, DependencyPropertyChangedEventArgs> propertyChanged)
            : base(defaultValue, (d, e) =>
            {
                var element = d as TElement;
                if (element != null)
                {
                    propertyChanged(element, e);
                }
            })
        {
        }
    }

    public class FrameworkElementPropertyMetadata : FrameworkElementPropertyMetadata<FrameworkElement>
    {
        public FrameworkElementPropertyMetadata(object defaultValue, Action<FrameworkElement, DependencyPropertyChangedEventArgs> propertyChanged)
            : base(defaultValue, propertyChanged)
        {
        }
    }
}
