/*
 * Sets the title, colour and icon of the tile for the active settings menu item. Taskbar and
 * Keyboard items are handled here, and any other name is passed to the shared base view model.
 * Brushes are looked up by key in application resources, and the text comes from the localized
 * resources given to the constructor.
 */
using System.Windows;
using System.Windows.Media;
using ZalreRia.EyeAssist.Settings.ViewModels.Controls;
using ZalreRia.SharedComponents.Localization;

namespace ZalreRia.WindowsControl.Settings.ViewModels.Controls
{
    public class WindowsControlMenuItemLogoViewModel : MenuItemLogoViewModel
    {
        private readonly ILocalizedResources _localizedResources;

        public WindowsControlMenuItemLogoViewModel(ILocalizedResources localizedResources)
            : base(localizedResources)
        {
            _localizedResources = localizedResources;
        }

        public override void UpdateCurrentTileProperties(string activeMenuItemName)
        {
            if (string.IsNullOrEmpty(activeMenuItemName))
            {
                // A null or empty name returns before anything changes, so the tile keeps its
                // previous state.
                return;
            }

            CurrentActiveMenuItemName = activeMenuItemName;

            // Only whitespace-only names reach this branch; they are stored as the current name
            // but hide the tile.
            if (string.IsNullOrWhiteSpace(activeMenuItemName))
            {
                TileVisibility = Visibility.Hidden;
            }
            else
            {
                TileVisibility = Visibility.Visible;

                // Ordinal, case-sensitive prefix match: "TaskbarSettings" gets the Taskbar tile,
                // "taskbar" goes to the base class.
                if (activeMenuItemName.StartsWith("Taskbar", System.StringComparison.Ordinal))
                {
                    TileText = _localizedResources.GetTranslation("Settings.WindowsControl.Taskbar");
                    // TryFindResource returns null for an unknown key, so a missing resource
                    // leaves the tile without a brush instead of throwing.
                    TileBrush = (Brush)Application.Current.TryFindResource("RedDarkBrush");
                    TileIcon = (Brush)Application.Current.TryFindResource("TaskbarSettingsIcon");
                }
                else if (activeMenuItemName.StartsWith("Keyboard", System.StringComparison.Ordinal))
                {
                    TileText = _localizedResources.GetTranslation("Settings.WindowsControl.Keyboard");
                    TileBrush = (Brush)Application.Current.TryFindResource("YellowDarkBrush");
                    TileIcon = (Brush)Application.Current.TryFindResource("KeyboardSettingsIcon");
                }
                else
                {
                    base.UpdateCurrentTileProperties(activeMenuItemName);
                }
            }
        }
    }
}
