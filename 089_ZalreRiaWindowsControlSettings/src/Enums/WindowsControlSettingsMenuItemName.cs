/*
 * Menu item names for the Windows control settings, extending the base set of settings menu item
 * names with two roots and the item names built from them.
 */
using ZalreRia.EyeAssist.Settings.Models;

namespace ZalreRia.WindowsControl.Settings.Enums
{
    public class WindowsControlSettingsMenuItemName : SettingsMenuItemName
    {
        public const string TaskbarRoot = "Taskbar";
        public const string KeyboardRoot = "Keyboard";

        /// <summary>
        /// Each item name is its root, a dot and a leaf, so this one is "Taskbar.Zoom" and the
        /// keyboard item below is "Keyboard.Keyboard".
        /// </summary>
        public const string WindowsControlZoom = TaskbarRoot + ".Zoom";
        public const string WindowsControlTasks = TaskbarRoot + ".Tasks";
        public const string WindowsControlTaskbar = TaskbarRoot + ".Taskbar";
        public const string WindowsControlSelection = TaskbarRoot + ".Selection";

        public const string WindowsControlKeyboard = KeyboardRoot + ".Keyboard";
    }
}
