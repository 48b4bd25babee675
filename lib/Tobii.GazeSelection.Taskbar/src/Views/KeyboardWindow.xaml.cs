namespace Tobii.GazeSelection.Taskbar.Views
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using Tobii.GazeSelection.Core;
    using Tobii.GazeSelection.FrameworkAbstraction;

    /// <summary>
    /// The gaze keyboard: a key is typed into the window that has the focus when the gaze activates
    /// it (the region properties' activation, at the keyboard dwell time) or it is clicked; the
    /// window itself never takes the focus. Enter closes the keyboard when asked to; the close key
    /// always does.
    /// </summary>
    public partial class KeyboardWindow
    {
        private const int GwlExStyle = -20;
        private const int WsExNoActivate = 0x08000000;
        private const string Layout = "1234567890QWERTYUIOPASDFGHJKL";
        private const string LowerRow = "ZXCVBNM";

        private readonly Action _close;

        /// <param name="close">Runs the workflow that closes the keyboard.</param>
        public KeyboardWindow(Action close, int dwellTime)
        {
            InitializeComponent();
            _close = close;
            foreach (var key in Layout + LowerRow)
            {
                AddKey(key.ToString(), key.ToString(), dwellTime);
            }

            AddKey("␣", " ", dwellTime);
            AddKey("⌫", "{BACKSPACE}", dwellTime);
            AddKey("⏎", "{ENTER}", dwellTime);
            AddKey("✕", null, dwellTime);
            SourceInitialized += (sender, args) =>
            {
                var handle = new WindowInteropHelper(this).Handle;
                SetWindowLong(handle, GwlExStyle, GetWindowLong(handle, GwlExStyle) | WsExNoActivate);
            };
        }

        private void AddKey(string label, string keys, int dwellTime)
        {
            var button = new Button { Content = label, Focusable = false, Margin = new Thickness(2), FontSize = 20 };
            button.Click += (sender, args) => Press(keys);
            if (WpfRegionProperties.WpfPropertiesController != null)
            {
                WpfRegionProperties.SetDwellTime(button, dwellTime);
                WpfRegionProperties.SetIsActivatable(button, true);
                WpfRegionProperties.AddActivatedHandler(button, (sender, args) => Press(keys));
            }

            Keys.Children.Add(button);
        }

        private void Press(string keys)
        {
            if (keys != null)
            {
                System.Windows.Forms.SendKeys.SendWait(keys);
            }

            if (keys == null || (keys == "{ENTER}" && WorkflowPresentation.Instance.CloseKeyboardOnEnterClick))
            {
                _close();
            }
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr window, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr window, int index, int value);
    }
}
