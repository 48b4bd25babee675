/*
 * Applies a blur-behind accent to a window through the user32 SetWindowCompositionAttribute
 * function. The public AccentKind is mapped to the native accent state and packed with a gradient
 * color into an AccentPolicy. That policy is copied to unmanaged memory and passed through a
 * WindowCompositionAttributeData that points at it and gives its size. The WPF window overload
 * looks up the window handle and reuses the handle overload.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public static class WindowAccentState
    {
        public enum AccentKind
        {
            None = 0,
            GaussianBlurBehind = 1,
            AcrylicBlurBehind = 2
        }


        /// <summary>
        /// Sequential layout keeps the fields in their declared order for marshalling; AccentFlags
        /// and AnimationId are left at zero by SetAccentPolicy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AccentPolicy
        {
            public AccentState AccentState;
            public uint AccentFlags;
            public uint GradientColor;
            public uint AnimationId;
        }

        /// <summary>
        /// Data points at the unmanaged AccentPolicy copy, and SizeOfData holds its byte count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        enum AccentState
        {
            ACCENT_DISABLED = 0,
            ACCENT_ENABLE_GRADIENT = 1,
            ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
            ACCENT_ENABLE_BLURBEHIND = 3,
            ACCENT_ENABLE_ACRYLICBLURBEHIND = 4,
            ACCENT_INVALID_STATE = 5
        }

        enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        [DllImport("user32.dll")]
        private static extern int GetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        public static bool SetAccentState(IntPtr handle, AccentKind accent)
        {
            // Alpha 1 with all color channels 0, later packed by ToAbgr.
            var gradientColor = System.Windows.Media.Color.FromArgb(1, 0, 0, 0);
            return SetAccentPolicy(handle, BlurTypeToAccentState(accent), gradientColor);
        }

        public static bool SetAccentState(System.Windows.Window window, AccentKind accent)
        {
                // WindowInteropHelper.Handle is IntPtr.Zero until the window's native window
                // exists, so call this after the window has been created.
                return SetAccentState(new System.Windows.Interop.WindowInteropHelper(window).Handle, accent);
        }

        private static bool SetAccentPolicy(IntPtr windowHandle, AccentState accentState, System.Windows.Media.Color gradientColor)
        {
            var accentPolicy = new AccentPolicy
            {
                AccentState = accentState,
                GradientColor = gradientColor.ToAbgr()
            };

            // The using block frees the unmanaged copy once the native call has returned.
            using (var accentPolicyNativeMemory = new NativeMemoryStruct<AccentPolicy>(ref accentPolicy))
            {
                var data = new WindowCompositionAttributeData
                {
                    Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                    SizeOfData = accentPolicyNativeMemory.SizeBytes,
                    Data = accentPolicyNativeMemory.Pointer
                };

                // A nonzero return from the native call is reported as true.
                return SetWindowCompositionAttribute(windowHandle, ref data) != 0;
            }
        }

        /// <summary>
        /// None and any undefined value both map to ACCENT_DISABLED.
        /// </summary>
        private static AccentState BlurTypeToAccentState(AccentKind accent)
        {
            switch(accent)
            {
                case AccentKind.GaussianBlurBehind:
                    return AccentState.ACCENT_ENABLE_BLURBEHIND;
                case AccentKind.AcrylicBlurBehind:
                    return AccentState.ACCENT_ENABLE_ACRYLICBLURBEHIND;
                case AccentKind.None:
                default:
                    return AccentState.ACCENT_DISABLED;
            }
        }
    }
}
