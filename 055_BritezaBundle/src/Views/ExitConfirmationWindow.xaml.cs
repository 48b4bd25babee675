/*
 * Modal confirmation window whose ShowDialog reports the user's choice as a nullable bool. The
 * first time it is loaded, the native window gets a blur-behind accent through the window
 * composition API.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Briteza.Bundle.Utils;
using NativeMethods = Briteza.Bundle.Utils.NativeMethods;

namespace Briteza.Bundle.Views
{
    public partial class ExitConfirmationWindow
    {
        #region Private fields

        /// <summary>
        /// Stays null unless a confirm or cancel handler ran before the window closed.
        /// </summary>
        private bool? _confirmed;

        #endregion

        #region Constructors

        public ExitConfirmationWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Hides the base ShowDialog: it returns true after OnConfirm, false after OnCancel, and
        /// null if the window closed any other way.
        /// </summary>
        public new bool? ShowDialog()
        {
            base.ShowDialog();
            return _confirmed;
        }

        #endregion

        #region Private methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the blur run only once, even if Loaded fires again.
            Loaded -= OnLoaded;
            BlurWindow();
        }

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            _confirmed = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _confirmed = false;
            Close();
        }

        private void BlurWindow()
        {
            var window = GetWindow(this);

            if (window == null)
                return;

            // The handle is read on Loaded, when the native window already exists.
            var windowHandle = new WindowInteropHelper(window).Handle;

            var accent = new NativeMethods.AccentPolicy
            {
                AccentState = NativeMethods.AccentState.AccentEnableBlurBehind,
                AccentOptions = NativeMethods.AccentOptions.DrawAllBorders
            };

            // The accent struct is copied into an unmanaged buffer of its marshalled size, because
            // the native call takes it by pointer through the Data field together with its size.
            var accentSize = Marshal.SizeOf(accent);
            var accentPointer = Marshal.AllocHGlobal(accentSize);
            Marshal.StructureToPtr(accent, accentPointer, false);

            var data = new NativeMethods.WindowCompositionAttributeData
            {
                Attribute = NativeMethods.WindowCompositionAttribute.AccentPolicy,
                SizeOfData = accentSize,
                Data = accentPointer
            };

            NativeMethods.SetWindowCompositionAttribute(windowHandle, ref data);
            // The buffer is released right after the native call.
            Marshal.FreeHGlobal(accentPointer);
        }

        #endregion
    }
}
