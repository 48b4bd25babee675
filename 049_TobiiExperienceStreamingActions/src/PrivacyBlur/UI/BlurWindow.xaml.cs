using System;
using System.Drawing;
using System.Windows;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    /// <summary>
    /// The members the controller needs from a window; it uses them so it can be run against
    /// something other than a real WPF window.
    /// </summary>
    internal interface IBlurWindow
    {
        IntPtr Handle { get; }
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        bool Activate();
        void Close();
        void UIActionAsync(Action action);
        bool ShouldHideWindow();
    }


    /// <summary>
    ///     MainWindow that will blur the screen context when calling the blur method. It will also unblur the screen when
    ///     calling the unblur method.
    /// </summary>
    /// <remarks>
    ///     We are setting the content of the window to blurred for EyeX version 1.2 onwards since we can't use the backdrop
    ///     property from .Net Core 3.
    ///     The content displayed in the window represents the desktop context without the blur.
    ///
    ///     This approach will trigger some user hooks which could represent a performance drawback refer to TEDL-10228.
    ///
    ///     Therefore we are using a stealth mode approach, setting the window to transparent, using a minimal stealth window instead of hiding the
    ///     window due to the faster response time while showing the window off screen.
    /// </remarks>
    public partial class BlurWindow : IBlurScreen, IBlurWindow
    {
        private readonly BlurWindowController _blurWindowController;

        private IntPtr _handle;
        public IntPtr Handle
        {
            get
            {
                // The handle is cached once it is nonzero; before the window's source exists, the
                // helper returns zero and is asked again on the next read.
                if (_handle != IntPtr.Zero)
                {
                    return _handle;
                }

                return _handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            }
        }


        /// <summary>
        /// The default blur is acrylic, and unblur switches the accent off altogether.
        /// </summary>
        public BlurWindow() : this(pointer => WindowAccentState.SetAccentState(pointer, WindowAccentState.AccentKind.AcrylicBlurBehind),
                                               pointer => WindowAccentState.SetAccentState(pointer, WindowAccentState.AccentKind.None))
        {

        }

        public BlurWindow(Func<IntPtr, bool> onBlur, Func<IntPtr, bool> onUnblur)
        {
            InitializeComponent();

            _blurWindowController = new BlurWindowController(
                                                 this,
                                                 new DesktopImageWrapper(DesktopImage, DesktopImageBackground),
                                                 new ScreenshotProvider(),
                                                 onBlur,
                                                 onUnblur,
                                                 new User32());

            // The window is shown right after the controller is built, so OnSourceInitialized can
            // call Initialize on a controller that already exists.
            Show();
        }

        public void UIAction(Action action) => this.InvokeUIAction(action);
        public void UIActionAsync(Action action) => this.InvokeUIActionAsync(action);

        public void Blur() => _blurWindowController.Blur();
        public void Unblur() => _blurWindowController.Unblur();

        public void SetBounds(Rectangle diuBounds) => _blurWindowController.SetBounds(diuBounds);

        public void Dismiss() => _blurWindowController.Dismiss();

        public void SetBatterySaverStatus(bool batterySaverOn) => _blurWindowController.SetBatterySaverStatus(batterySaverOn);

        public bool ShouldHideWindow()
        {
            // Always true, so DoUnblur always moves the window back to its 1 by 1 position.
            return true;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Remove the window from VI hooks.
            _blurWindowController.Initialize();
        }
    }
}
