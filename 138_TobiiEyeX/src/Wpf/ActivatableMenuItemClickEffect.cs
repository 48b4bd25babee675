using System.Windows.Controls;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element event handle for toggling and clicking menu items.
    /// Handles the <see cref="BehaviorEventType.Activated"/> event for the <see cref="MenuItem "/> type and all subtypes.
    /// </summary>
    public class ActivatableMenuItemClickEffect : ElementEventEffect<MenuItem, BehaviorEventArgs>
    {
        protected override void OnEvent(MenuItem element, BehaviorEventArgs args)
        {
            // The submenu is toggled before the click, so every activation both opens or closes
            // the submenu and raises the click.
            element.IsSubmenuOpen = !element.IsSubmenuOpen;
            FrameworkElementHelper.ClickElement(element);
        }
    }
}
