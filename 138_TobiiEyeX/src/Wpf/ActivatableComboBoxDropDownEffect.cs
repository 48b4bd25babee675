using System.Windows.Controls;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element event handle for activating combo boxes.
    /// Handles the <see cref="BehaviorEventType.Activated"/> event
    /// for the <see cref="ComboBox "/> type and all subtypes.
    /// </summary>
    public class ActivatableComboBoxDropDownEffect : ElementEventEffect<ComboBox, BehaviorEventArgs>
    {
        protected override void OnEvent(ComboBox element, BehaviorEventArgs args)
        {
            // Each activation flips the state, so two activations in a row open and then close the
            // drop-down.
            element.IsDropDownOpen = !element.IsDropDownOpen;
        }
    }
}
