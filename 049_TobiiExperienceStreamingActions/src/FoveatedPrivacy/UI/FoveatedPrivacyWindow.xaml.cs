using System;
using System.Windows;
using System.Windows.Interop;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy.UI
{
    /// <summary>
    /// Transparent topmost window over the screen on which the foveated lens is composed: the
    /// displaced screen image everywhere but under the lens. It is shown when created and closed
    /// on Dismiss.
    /// </summary>
    public partial class FoveatedPrivacyWindow : Window, IFoveatedScreen, IFoveatedWindow
    {
        private readonly IFoveatedDesktopImageHandler _handler;

        public FoveatedPrivacyWindow()
        {
            InitializeComponent();
            var screenShotProvider = new SharpDXScreenShotProvider();
            _handler = new FoveatedDesktopImageHandler(new User32(), screenShotProvider, this,
                new CoreDispatcherHelper(), new CompositorHelper(screenShotProvider));
            SourceInitialized += (sender, args) => _handler.Initialize();
            Loaded += (sender, args) => _handler.Start();
            Show();
        }

        public IntPtr Handle => new WindowInteropHelper(this).Handle;

        public void Dismiss()
        {
            Dispatcher.Invoke(() =>
            {
                _handler.Stop();
                Close();
            });
        }

        public void SetBounds(Rectangle bounds) => Dispatcher.Invoke(() => _handler.SetBounds(bounds));

        public void UpdateGaze(GazeData gazeData) => Dispatcher.InvokeAsync(() => _handler.UpdateGaze(gazeData));

        public void UpdateSettings((float, float) lensScale, float lensShiftThreshold, bool useMousePosition) =>
            Dispatcher.Invoke(() => _handler.UpdateSettings(lensScale, lensShiftThreshold, useMousePosition));
    }
}
