using System;
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A base class for element bounds providers.
    /// Handles precendense.
    /// </summary>
    public abstract class ElementBoundsProviderBase<TElement> : IElementBoundsProvider
        where TElement : FrameworkElement
    {
        /// <summary>
        /// Gets the type of element that this provider handles.
        /// </summary>
        public Type ElementType { get { return typeof(TElement); } }

        /// <summary>
        /// Counts the number of types in the handled type's inheritance chain, Object included. A
        /// more derived element type gets a higher value, so a more specific provider outranks a
        /// general one.
        /// </summary>
        public int Precedense { get; private set; }

        protected abstract Rect TryGetBounds(TElement element);

        protected ElementBoundsProviderBase()
        {
            for (var baseType = ElementType;
                baseType != null;
                baseType = baseType.BaseType)
            {
                ++Precedense;
            }
        }

        Rect IElementBoundsProvider.GetBounds(FrameworkElement element)
        {
            return GetBounds(element);
        }

        protected Rect GetBounds(FrameworkElement element)
        {
            // Unchecked cast; the element must be a TElement or an InvalidCastException is thrown.
            return TryGetBounds((TElement)element);
        }

    }
}
