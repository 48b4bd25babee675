using System.Windows;
using System.Windows.Controls;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element bounds provider for expanders.
    /// Handles the <see cref="Expander "/> type and all subtypes.
    /// </summary>
    public class ExpanderBoundsProvider : ElementBoundsProviderBase<Expander>
    {
        protected override Rect TryGetBounds(Expander element)
        {
            // Uses the header toggle button's bounds when one is found, so the gaze target is the
            // header rather than the whole expanded content. Falls back to the expander's own
            // bounds.
            var toggleButton = FrameworkElementHelper.GetExpanderHeaderToggleButton(element);
            return toggleButton == null ? element.GetContentBounds() : toggleButton.GetContentBounds();
        }
    }
}
