using System.Windows;
using System.Windows.Controls;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element event handle for selecting tab items.
    /// Handles the <see cref="BehaviorEventType.Activated"/> event
    /// for the <see cref="TabItem "/> type and all subtypes.
    /// </summary>
    public class ActivatableTabItemSelectEffect : ElementEventEffect<TabItem, BehaviorEventArgs>
    {
        protected override void OnEvent(TabItem element, BehaviorEventArgs args)
        {
            // Only selects; activating an already selected tab has no further effect.
            element.IsSelected = true;
        }
    }
}
