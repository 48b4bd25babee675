using System.Windows;
using System.Windows.Controls;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A base class for element event effects.
    /// </summary>
    /// <typeparam name="TArgs">
    /// The type of event handler arguments.
    /// </typeparam>
    public abstract class ElementEventEffect<TArgs> : IElementEventEffect
    {
        void IElementEventEffect.OnEvent(FrameworkElement element, object args)
        {
            // Ineligible elements are silently ignored rather than raising an error.
            if (!CanHandleElement(element))
                return;

            // Unchecked cast; args of a different type throw InvalidCastException.
            OnEvent(element, (TArgs)args);
        }

        /// <summary>
        /// A virtual method that determines whether <see cref="OnEvent(FrameworkElement, TArgs) "/> can be
        /// invoked with the specified element parameter.
        /// The default implementation returns whether the element is enabled.
        /// <remarks>
        /// Can be overriden.
        /// </remarks>
        /// </summary>
        protected virtual bool CanHandleElement(FrameworkElement element)
        {
            return element.IsEnabled;
        }

        /// <summary>
        /// A method that is invoked by an <see cref="IElementEventEffect"/> when an event occurs.
        /// </summary>
        protected abstract void OnEvent(FrameworkElement element, TArgs args);
    }

    /// <summary>
    /// A base class for element event effects.
    /// </summary>
    /// <typeparam name="TElement">
    /// The type of element to operate on.
    /// </typeparam>
    /// <typeparam name="TArgs">
    /// The type of event handler arguments.
    /// </typeparam>
    /// <remarks>
    /// Can be overriden.
    /// </remarks>
    public abstract class ElementEventEffect<TElement, TArgs> : ElementEventEffect<TArgs>
        where TElement : FrameworkElement
    {
        /// <summary>
        /// Sealed so subclasses implement only the typed overload; the cast is guarded by
        /// CanHandleElement.
        /// </summary>
        protected sealed override void OnEvent(FrameworkElement element, TArgs args)
        {
            OnEvent((TElement)element, args);
        }

        protected override bool CanHandleElement(FrameworkElement element)
        {
            // The type test comes first, so elements of other types are rejected before IsEnabled
            // is read, and the cast in OnEvent cannot fail.
            return element is TElement && base.CanHandleElement(element);
        }

        /// <summary>
        /// A method that is invoked by an <see cref="IElementEventEffect"/> when an event occurs.
        /// </summary>
        protected abstract void OnEvent(TElement element, TArgs args);
    }
}
