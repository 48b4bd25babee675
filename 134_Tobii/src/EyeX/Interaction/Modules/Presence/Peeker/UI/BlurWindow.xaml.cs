/*
 * A WPF window blurs a screen area by being shown and unblurs it by being hidden, using a window
 * accent for the blur effect. Blur, Unblur and Dismiss run synchronously on the window's
 * dispatcher thread. The accent is applied once the native handle exists, and the unblur accent is
 * applied on close.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// Interaction logic for BlurWindow.xaml
    /// </summary>
    public partial class BlurWindow : IBlurScreen
    {
        /// <summary>
        /// Win32 index for the extended window style, and the transparent and tool-window extended
        /// style bits.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_TOOLWINDOW = 0x80;

        private readonly WindowAccentState.AccentKind _blurAccentKind;
        private readonly WindowAccentState.AccentKind _unblurAccentKind;

        /// <summary>
        /// By default the window uses an acrylic blur-behind accent, and no accent when closing.
        /// </summary>
        public BlurWindow() : this(WindowAccentState.AccentKind.AcrylicBlurBehind, WindowAccentState.AccentKind.None)
        {
        }

        public BlurWindow(WindowAccentState.AccentKind blurAccentKind, WindowAccentState.AccentKind unblurAccentKind)
        {   
            InitializeComponent();
            _blurAccentKind = blurAccentKind;
            _unblurAccentKind = unblurAccentKind;
        }

        public void Blur()
        {
            // Dispatcher.Invoke blocks the caller until the window's thread has run the action.
            this.Dispatcher.Invoke(DoBlur);
        }

        public void Unblur()
        {
            this.Dispatcher.Invoke(DoUnblur);
        }

        /// <summary>
        /// Unlike the other members, this is not dispatched, so it must be called on the window's
        /// thread.
        /// </summary>
        public void SetBounds(System.Drawing.Rectangle diuBounds)
        {
            Left = diuBounds.Left;
            Top = diuBounds.Top;
            Width = diuBounds.Width;
            Height = diuBounds.Height;
        }

        public void Dismiss()
        {
            this.Dispatcher.Invoke(Close);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            User32 user32 = new User32();
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            // Read-modify-write keeps the existing extended styles and only adds the two bits.
            var dwNewLong = user32.GetWindowLong(windowHandle, GWL_EXSTYLE);
            dwNewLong = dwNewLong | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW;
            user32.SetWindowLong(windowHandle, GWL_EXSTYLE,
                dwNewLong);
            // Set here because the accent needs the native handle, which exists from this point.
            WindowAccentState.SetAccentState(this, _blurAccentKind);
        }

        protected override void OnClosed(EventArgs e)
        {
            WindowAccentState.SetAccentState(this, _unblurAccentKind);
            base.OnClosed(e);
        }

        private void DoBlur()
        {
            // Show and Hide run only when the visibility actually changes, so repeated calls do
            // nothing.
            if (Visibility != Visibility.Visible)
                Show();
        }

        private void DoUnblur()
        {
            if (Visibility == Visibility.Visible)
                Hide();
        }
    }
}
