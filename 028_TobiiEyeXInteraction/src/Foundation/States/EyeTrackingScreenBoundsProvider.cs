/*
 * Holds the eye tracker's screen bounds, read from the engine state "eyeTracking.screenBounds",
 * and raises TrackedScreenBoundsChanged on the UI thread when they change. The constructor
 * subscribes to the state observer before it reads the starting value. Later updates go from the
 * observer's Changed event through the ScreenBounds setter, which filters out repeated values.
 * Dispose unsubscribes and then disposes the observer.
 */
namespace Tobii.EyeX.Interaction.Foundation.States
{
    using System;
    using System.Globalization;
    using System.Windows;

    using Caliburn.Micro;

    using Core.Extensions;

    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    using TemporaryCommon;

    using Tech.NETCommon.ClrExtensions;
    using Tech.NETCommon.Logging;
    using Tech.NETCommon.Mathematics;

    using Rectangle = Tech.NETCommon.Mathematics.Rectangle;

    public class EyeTrackingScreenBoundsProvider : IEyeTrackingScreenBoundsProvider, IDisposable
    {
        private Rectangle _screenBounds;
        private readonly EngineStateObserver<Rectangle> _engineStateObserver;

        public event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;
        
        public EyeTrackingScreenBoundsProvider(IContext context)
        {
            _engineStateObserver = new EngineStateObserver<Rectangle>(
                    context,
                    "eyeTracking.screenBounds");
            _engineStateObserver.Changed += EngineStateObserverOnChanged;
            // The starting value is written straight to the field, so no change event fires for
            // it; default(Rectangle) is the fallback.
            _screenBounds = _engineStateObserver.GetStateValueOrDefault(default(Rectangle));
        }

        private void EngineStateObserverOnChanged(object sender, EngineStateValue<Rectangle> engineStateValue)
        {
            // Invalid state values are ignored, so the last valid bounds stay in place.
            if (!engineStateValue.IsValid)
            {
                return;
            }

            ScreenBounds = engineStateValue.Value;
        }

        public Rectangle ScreenBounds
        {
            get { return _screenBounds; }
            private set
            {
                this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Tracked Screen Bounds set to {0}", value));

                // The log line is written even for a repeated value; only a real change updates
                // the field and raises the event.
                if (_screenBounds.Equals(value))
                {
                    return;
                }

                _screenBounds = value;

                // Subscribers are notified asynchronously on the UI thread with the captured value
                // converted through ToNewRectangle.
                Execute.OnUIThreadAsync(() =>
                {
                    TrackedScreenBoundsChanged?.Invoke(this, new ScreenBoundsChangedEventArgs(value.ToNewRectangle()));
                });
            }
        }

        public void Dispose()
        {
            _engineStateObserver.Changed -= EngineStateObserverOnChanged;
            _engineStateObserver.Dispose();
        }
    }
}
