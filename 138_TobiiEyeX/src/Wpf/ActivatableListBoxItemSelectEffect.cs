using System.Windows.Controls;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// A default element event handle for selecting list box items.
    /// Handles the <see cref="BehaviorEventType.Activated"/> event for the <see cref="ListBoxItem "/> type and all subtypes.
    /// </summary>
    public class ActivatableListBoxItemSelectEffect : ElementEventEffect<ListBoxItem, BehaviorEventArgs>
    {
        protected override void OnEvent(ListBoxItem element, BehaviorEventArgs args)
        {
            // Focus is moved before selecting, for every branch.
            element.Focus();

            // ComboBoxItem and ListViewItem both derive from ListBoxItem, so the derived types are
            // tested before the generic toggle.
            var comboBoxItem = element as ComboBoxItem;
            var listViewItem = element as ListViewItem;

            if (comboBoxItem != null)
            {
                // Without an owning ComboBox nothing is selected; only the focus change remains.
                var parentComboBox = element.FindAncestor<ComboBox>();
                if (parentComboBox == null)
                    return;

                // Sets SelectedItem to the container itself.
                parentComboBox.SelectedItem = comboBoxItem;
                parentComboBox.IsDropDownOpen = false;
            }
            else if (listViewItem != null)
            {
                var parentListBox = element.FindAncestor<ListView>();
                if (parentListBox == null)
                    return;

                parentListBox.SelectedItem = listViewItem;
            }
            else
            {
                // Plain list box items toggle, so a second activation deselects.
                element.IsSelected = !element.IsSelected;
            }
        }
    }
}
