/*
 * A message-box window. The constructor binds a fresh view model as DataContext, Create fills that
 * view model with the message, the button text and a system information icon, and Show displays
 * the window through ShowModalDialog. When the window loads, its Win32 style is edited to drop the
 * system menu and the maximize button. A button activation then sets DialogResult.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Tobii.QuavaRia.Client.Interaction.Wpf;

namespace Tobii.Cx.Popup.QuavaRia2Proxy
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Drawing;
    using Tobii.QuavaRia.Server.Presentation;

    public partial class TecMessageBox
    {
        /// <summary>
        /// GWL_STYLE index for Get/SetWindowLong; the two masks are the WS_SYSMENU and
        /// WS_MAXIMIZEBOX style bits.
        /// </summary>
        private const int GwlStyle = -16;
        public const int WsSysmenu = 0x00080000;
        public const int WsMaximizebox = 0x00010000;

        internal TecMessageBox()
        {
            InitializeComponent();
            ViewModel = new TecMessageBoxViewModel();
            DataContext = ViewModel;

            Loaded += OnWindowLoaded;
        }

        /// <summary>
        /// Runs on Loaded because the native handle exists by then. Clearing both bits turns a
        /// style of 0x16CF0000 into 0x16C60000, which removes the close button together with the
        /// system menu.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var interopHelper = new WindowInteropHelper(this);
            int ws = TecMessageBox.GetWindowLong(interopHelper.Handle, GwlStyle);

            // hide the close and maximize buttons
            ws &= ~(WsSysmenu | WsMaximizebox);
            SetWindowLong(interopHelper.Handle, GwlStyle, ws);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private TecMessageBoxViewModel ViewModel { get; set; }

        private void OnButtonClick(object sender, Tobii.QuavaRia.Client.Interaction.Wpf.RoutedActivateEventArgs e)
        {
            var button = (Button)sender;
            // A cancel button yields false and any other button yields true. Assigning
            // DialogResult closes a window shown modally.
            DialogResult = !button.IsCancel;
        }

        public static bool? Show(string message, TecMessageBoxSeverity severity, Window owner, string buttonText)
        {
            bool? result = null;

            var tecMessageBox = Create(message, severity, owner, buttonText);
            if (tecMessageBox != null)
            {
                result = tecMessageBox.ShowModalDialog();
            }

            return result;
        }
        
        private static TecMessageBox Create(string message, TecMessageBoxSeverity severity, Window owner, string buttonText)
        {
            // The nested initializer sets properties on the view model the constructor already
            // created and bound, rather than replacing it.
            return new TecMessageBox
            {
                ViewModel = 
                { 
                    Image = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                    Message = message,
                    ButtonText = buttonText
                },
                Owner = owner
            };
        }

        public static bool? ShowInfo(string message, string buttonText)
        {
            // Passes a null owner, so the box is not tied to any window.
            return Show(message, TecMessageBoxSeverity.Information, null, buttonText);
        }
   }
}
