namespace ZalreRia.EyeAssist.Foundation.Screen
{
    using System;
    using System.Linq;
    using SharedComponents.DisplayAreaHandling;
    using SharedComponents.Extensions;
    using SharedComponents.Utilities;
    using Tobii.Interaction;
    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    /// The screen the eye tracker is set up on: the Windows screen whose bounds are the engine's screen
    /// bounds, the primary screen until the engine tells them or when none matches.
    /// </summary>
    public class EyeTrackedScreenProvider : DisposableBase, IEyeTrackedScreenProvider
    {
        private readonly EngineStateObserver<Rectangle> _screenBoundsObserver;

        public EyeTrackedScreenProvider(Host host, EngineStateObserver<Rectangle> screenBoundsObserver, EngineStateObserver<Size> displaySizeObserver)
        {
            _screenBoundsObserver = screenBoundsObserver;
            EyeTrackedScreen = FindScreen();
            _screenBoundsObserver.Changed += OnScreenBoundsChanged;
        }

        public event EventHandler<ScreenChangedEventArgs> EyeTrackedScreenChanged;

        public IScreen EyeTrackedScreen { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _screenBoundsObserver.Changed -= OnScreenBoundsChanged;
            }
        }

        private IScreen FindScreen()
        {
            var bounds = _screenBoundsObserver.CurrentValue;
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            if (bounds != null && bounds.IsValid)
            {
                var rectangle = new System.Drawing.Rectangle((int)bounds.Value.X, (int)bounds.Value.Y, (int)bounds.Value.Width, (int)bounds.Value.Height);
                screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.Bounds == rectangle) ?? screen;
            }

            return new ScreenWrapper(screen);
        }

        private void OnScreenBoundsChanged(object sender, EngineStateValue<Rectangle> e)
        {
            if (!e.IsValid)
            {
                return;
            }

            EyeTrackedScreen = FindScreen();
            EyeTrackedScreenChanged.Raise(this, new ScreenChangedEventArgs(EyeTrackedScreen));
        }
    }
}
