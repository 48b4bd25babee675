using System.Windows;
using System.Windows.Controls.Primitives;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element event handle for clicking buttons.
    /// Handles the <see cref="BehaviorEventType.Activated"/> event for the <see cref="ButtonBase "/> type and all subtypes.
    /// </summary>
    public class ActivatableButtonClickEffect : ElementEventEffect<ButtonBase, BehaviorEventArgs>
    {
        protected override void OnEvent(ButtonBase element, BehaviorEventArgs args)
        {
            // Args are ignored; every accepted activation performs one click.
            FrameworkElementHelper.ClickElement(element);
        }
    }
}
