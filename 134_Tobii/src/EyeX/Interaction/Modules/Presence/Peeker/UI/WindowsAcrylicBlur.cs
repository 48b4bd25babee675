/*
 * Turns a blur-behind accent on or off for a WPF window through the user32
 * SetWindowCompositionAttribute call. Each toggle builds an accent policy, copies it into
 * unmanaged memory, passes its pointer and size in an attribute record, and then frees that
 * memory. A flag limits each call to a real change of state, so a repeated enable or disable
 * returns false and does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public class WindowsAcrylicBlur
    {
        /// <summary>
        /// Shifted into the top byte of the policy's gradient colour on both the enable and the
        /// disable call.
        /// </summary>
        private uint _blurOpacity;
        private bool _isCurrentlyBlurred;

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        public bool EnableBlur(Window ms)
        {
            if (_isCurrentlyBlurred) return false;
            _isCurrentlyBlurred = true;

            var windowHelper = new WindowInteropHelper(ms);


            var policy = new AccentPolicy {AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND};
            policy.GradientColor = _blurOpacity << 24;

            // The size comes from the marshalled layout, and the record's SizeOfData carries it so
            // the native side reads the whole policy.
            var accentStructSize = Marshal.SizeOf(policy);
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            // false because the block was just allocated and holds no earlier structure that would
            // need releasing.
            Marshal.StructureToPtr(policy, accentPtr, false);

            var data = new WindowCompositionAttributeData
            {
                Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            SetWindowCompositionAttribute(windowHelper.Handle, ref data);

            // Released once the call returns, matching the AllocHGlobal above so no toggle leaves
            // an unmanaged block behind.
            Marshal.FreeHGlobal(accentPtr);
            return true;
        }

        public bool DisableBlur(Window ms)
        {
            if (!_isCurrentlyBlurred) return false;
            _isCurrentlyBlurred = false;

            var windowHelper = new WindowInteropHelper(ms);

            // Disabling sends the same policy shape with the disabled state, which removes the
            // accent from the window.
            var policy = new AccentPolicy {AccentState = AccentState.ACCENT_DISABLED};
            policy.GradientColor = _blurOpacity << 24;

            var accentStructSize = Marshal.SizeOf(policy);
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(policy, accentPtr, false);

            var data = new WindowCompositionAttributeData
            {
                Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            SetWindowCompositionAttribute(windowHelper.Handle, ref data);

            Marshal.FreeHGlobal(accentPtr);
            return true;
        }

        private enum AccentState
        {
            ACCENT_DISABLED = 0,
            ACCENT_ENABLE_GRADIENT = 1,
            ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
            ACCENT_ENABLE_BLURBEHIND = 3,
            ACCENT_ENABLE_ACRYLICBLURBEHIND = 4,
            ACCENT_INVALID_STATE = 5
        }

        private enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }


        /// <summary>
        /// Field order matters here: C# structs use sequential layout by default, so Marshal copies
        /// these fields in their declared order.
        /// </summary>
        private struct AccentPolicy
        {
            public AccentState AccentState;
            public uint AccentFlags;
            public uint GradientColor;
            public uint AnimationId;
        }

        private struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }
    }
}
