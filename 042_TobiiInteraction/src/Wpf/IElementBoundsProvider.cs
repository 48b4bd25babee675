using System;
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// Used to control how an element is interpreted by the WPF framework support.
    /// The bounds provider is required for the framework to be able to interpret how an element is laid out on screen.
    /// </summary>
    public interface IElementBoundsProvider
    {
        /// <summary>
        /// Gets the element type supported by this class, it does NOT matter if a subtype is registered,
        /// you must be able to be explicit here to ensure the best bounds provider is used.
        /// </summary>
        Type ElementType { get; }

        /// <summary>
        /// Used to choose among several providers registered for the same element type.
        /// </summary>
        int Precedense { get; }
        /// <summary>
        /// Gets the bounds for the specified element.
        /// </summary>
        Rect GetBounds(FrameworkElement element);
    }
}
