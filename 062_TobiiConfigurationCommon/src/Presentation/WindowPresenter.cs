/*
 * Shows a view model's window as a modal dialog over a screen area. ShowWindowDialog builds the
 * window, sets its flow direction and trims the area for a bottom strip. InitializeAndShowWindow
 * then places the window and wires the cancel keys. For full-screen windows, it also re-fits the
 * window to its monitor on display changes until the dialog closes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;

namespace Tobii.Configuration.Common.Presentation
{
    public class WindowPresenter : IWindowPresenter
    {
        private readonly ICultureHelper _cultureHelper;

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowPresenter(ICultureHelper cultureHelper)
        {
            _cultureHelper = cultureHelper;
        }

        public void ShowWindowDialog<T>(Rectangle screenBounds, object viewModel, Action cancelCallback,
            WindowPresenterType type = WindowPresenterType.FullScreen) where T : Window, new()
        {
            var window = new T { DataContext = viewModel };

            // Flow direction follows the calling thread's UI culture, as judged by the injected
            // culture helper.
            var cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            window.FlowDirection = _cultureHelper.GetTextFlowDirectionForCulture(cultureName);

            var bounds = screenBounds.ToDiuRect();

            // A bottom strip keeps the lower 300 units of the area: Top 0 and Height 1080 become
            // Top 780 and Height 300. Areas 300 high or less are used whole.
            if (type == WindowPresenterType.BottomStrip && bounds.Height > 300)
            {
                bounds = new DiuRect(bounds.Left, bounds.Top + bounds.Height - 300, bounds.Width, 300);
            }

            InitializeAndShowWindow(bounds, cancelCallback, window, type);
        }

        /// <summary>
        ///     Sets the window bounds and shows the window.
        /// </summary>
        /// <typeparam name="T">The window to show</typeparam>
        /// <param name="bounds">The bounds of the window in DiU</param>
        /// <param name="cancelCallback">Callback that will be called when user hits Esc or Alt+F4</param>
        /// <param name="window">
        /// To improve performance we create the instance before calling this method to avoid getting the UI
        /// thread unresponsive.
        /// </param>
        /// <param name="type">Specifies the window presenter type</param>
        private static void InitializeAndShowWindow<T>(DiuRect bounds, Action cancelCallback, T window,
            WindowPresenterType type = WindowPresenterType.FullScreen) where T : Window, new()
        {
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;

            if (cancelCallback != null)
            {
                window.PreviewKeyDown += (sender, args) =>
                {
                    if (args.Key == Key.Escape)
                    {
                        cancelCallback();
                        // Marking the key handled stops it routing on to the window's own key
                        // handlers.
                        args.Handled = true;
                    }

                    // While Alt is held, WPF reports the key as Key.System, so F4 is read from the
                    // keyboard state rather than from args.Key.
                    var isRightOrLeftAltPressed = Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.LeftAlt);

                    if (isRightOrLeftAltPressed == false)
                    {
                        return;
                    }

                    if (Keyboard.IsKeyDown(Key.F4))
                    {
                        cancelCallback();
                        args.Handled = true;
                    }
                };
            }

            EventHandler displaySettingsChanged = (sender, args) =>
            {
                MakeWindowFullscreenAgain(window);
            };

            // Only full-screen windows follow display changes; a bottom strip keeps the bounds it
            // was given.
            if (type == WindowPresenterType.FullScreen)
            {
                SystemEvents.DisplaySettingsChanged += displaySettingsChanged;
            }

            window.ShowDialog();
            // ShowDialog blocks until the window closes. The static event is then detached so it
            // no longer holds the window or re-fits a closed one.
            SystemEvents.DisplaySettingsChanged -= displaySettingsChanged;
        }

        private static void MakeWindowFullscreenAgain<T>(T window) where T : Window, new()
        {
            var interop = new WindowInteropHelper(window);
            // The monitor is taken from where the window is now, not from the area it was first
            // placed on.
            var currentScreen = Screen.FromHandle(interop.Handle);
            // Screen bounds are in device pixels, and the window's device-to-DIU transform
            // converts them: at 150% scaling a 3840 by 2160 monitor becomes 2560 by 1440.
            var fromDevice = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice;
            var topLeft = fromDevice.Transform(new System.Windows.Point(currentScreen.Bounds.Left, currentScreen.Bounds.Top));
            // Size goes through a Vector so the transform's translation is not applied to width
            // and height.
            var size = fromDevice.Transform(new System.Windows.Vector(currentScreen.Bounds.Width, currentScreen.Bounds.Height));
            window.Left = topLeft.X;
            window.Top = topLeft.Y;
            window.Width = size.X;
            window.Height = size.Y;
        }
    }
}
