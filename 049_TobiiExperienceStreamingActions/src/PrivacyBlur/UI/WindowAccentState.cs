/*
 * Turns a window's blur-behind accent on or off through user32 SetWindowCompositionAttribute. The
 * public AccentKind is mapped to a native accent state and packed into an AccentPolicy with a
 * nearly transparent black gradient. That policy is copied to unmanaged memory and passed by
 * pointer inside WindowCompositionAttributeData. Both SetAccentState overloads return true when
 * the native call returns nonzero.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    public static class WindowAccentState
    {
        public enum AccentKind
        {
            None = 0,
            GaussianBlurBehind = 1,
            AcrylicBlurBehind = 2
        }

        #region Structs & Enums

        /// <summary>
        /// These values are passed to native code as they are, so they must not be renumbered.
        /// </summary>
        private enum AccentState
        {
            ACCENT_DISABLED = 0,
            ACCENT_ENABLE_GRADIENT = 1,
            ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
            ACCENT_ENABLE_BLURBEHIND = 3,
            ACCENT_ENABLE_ACRYLICBLURBEHIND = 4, // Fall Creators Update (1709) & later
            ACCENT_INVALID_STATE = 5
        }

        private enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        // ReSharper disable MemberCanBePrivate.Local, UnassignedField.Local
        private struct AccentPolicy
        {
            /// <summary>
            /// Field order and types define the native layout; AccentFlags and AnimationId stay
            /// zero here.
            /// </summary>
            public AccentState AccentState;
            public uint AccentFlags;
            public uint GradientColor;
            public uint AnimationId;
        }

        private struct WindowCompositionAttributeData
        {
            /// <summary>
            /// Data points at the marshalled AccentPolicy and SizeOfData gives its size in bytes.
            /// </summary>
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        #endregion

        #region Methods

        public static bool SetAccentState(IntPtr pointer, AccentKind accent)
        {
            return SetAccentPolicy(pointer, BlurTypeToAccentState(accent), System.Windows.Media.Color.FromArgb(1, 0, 0, 0)); // RGB black
        }

        public static bool SetAccentState(Window window, AccentKind accent)
        {
            // WindowInteropHelper gives a zero handle until the native window exists, so this is
            // only useful once the window has been shown or source-initialized.
            return SetAccentState(new WindowInteropHelper(window).Handle, accent);
        }

        private static bool SetAccentPolicy(IntPtr windowHandle, AccentState accentState,
                                            System.Windows.Media.Color gradientColor)
        {
            var accent = new AccentPolicy
            {
                AccentState = accentState,
                GradientColor = gradientColor.ToAbgr()
            };

            // The unmanaged copy lives only for the native call and is freed when the using block
            // ends.
            using (var accentPtr = new NativeMemoryStruct<AccentPolicy>(ref accent))
            {
                var data = new WindowCompositionAttributeData
                {
                    Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                    SizeOfData = accentPtr.SizeBytes,
                    Data = accentPtr.Pointer
                };
                return SetWindowCompositionAttribute(windowHandle, ref data) != 0;
            }
        }

        private static AccentState BlurTypeToAccentState(AccentKind accent)
        {
            // None and any value outside the enum fall back to disabled, which removes the accent.
            switch (accent)
            {
                case AccentKind.GaussianBlurBehind:
                    return AccentState.ACCENT_ENABLE_BLURBEHIND;

                case AccentKind.AcrylicBlurBehind:
                    return AccentState.ACCENT_ENABLE_ACRYLICBLURBEHIND;

                default:
                    return AccentState.ACCENT_DISABLED;
            }
        }

        #endregion

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd,
                                                                ref WindowCompositionAttributeData data);

        [DllImport("user32.dll")]
        private static extern int GetWindowCompositionAttribute(IntPtr hwnd,
                                                                ref WindowCompositionAttributeData data);
    }
}
