using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Tobii.Interaction.Wpf
{
    internal static class FrameworkElementHelper
    {
        /// <summary>
        /// Clicks a button or menu item as a mouse click would: its OnClick toggles, raises Click
        /// and executes the command.
        /// </summary>
        public static void ClickElement(FrameworkElement element)
        {
            var onClick = element.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            onClick?.Invoke(element, null);
        }

        /// <summary>
        /// The toggle button of the expander's header, or null when its template has none.
        /// </summary>
        public static ToggleButton GetExpanderHeaderToggleButton(Expander expander)
        {
            return expander.FindChild(child => child is ToggleButton) as ToggleButton;
        }
    }

    internal static class WpfExtensions
    {
        public static IntPtr GetHandle(Window window)
        {
            return window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
        }
    }
}
