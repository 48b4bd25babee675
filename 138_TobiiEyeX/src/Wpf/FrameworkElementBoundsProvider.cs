using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element bounds provider for framework elements.
    /// Handles the <see cref="FrameworkElement "/> type and all subtypes.
    /// </summary>
    public class FrameworkElementBoundsProvider : ElementBoundsProviderBase<FrameworkElement>
    {
        /// <summary>
        /// Screen-space bounds; returns Rect.Empty when the element is not connected to a
        /// presentation source or has a negative size.
        /// </summary>
        protected override Rect TryGetBounds(FrameworkElement element)
        {
            return element.GetContentBounds();
        }
    }
}
