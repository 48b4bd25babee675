using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element event handle toggling expanders.
    /// Handles the <see cref="BehaviorEventType.Activated"/> event
    /// for the <see cref="Expander "/> type and all subtypes.
    /// </summary>
    public class ActivatableExpanderToggleEffect : ElementEventEffect<Expander, BehaviorEventArgs>
    {
        protected override void OnEvent(Expander element, BehaviorEventArgs args)
        {
            // The toggle button is clicked rather than IsExpanded being set, so the click path of
            // the header control runs. Without a header button activation does nothing.
            var toggleButton = FrameworkElementHelper.GetExpanderHeaderToggleButton(element);
            if (toggleButton == null)
                return;

            FrameworkElementHelper.ClickElement(toggleButton);
        }
    }
}
