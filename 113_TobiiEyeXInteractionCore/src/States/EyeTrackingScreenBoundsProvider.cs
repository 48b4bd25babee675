/*
 * Keeps the eye tracker's screen bounds current by watching the engine state
 * "eyeTracking.screenBounds". The constructor subscribes to changes, then reads the current value,
 * falling back to a default rectangle. Valid updates go through the ScreenBounds setter, which
 * logs them, skips equal values, stores new ones and raises TrackedScreenBoundsChanged
 * asynchronously on the UI thread. Dispose unsubscribes before disposing the observer.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.States
{
    public class EyeTrackingScreenBoundsProvider : IEyeTrackingScreenBoundsProvider, IDisposable
    {
        private Rectangle _screenBounds;
        private readonly EngineStateObserver<Rectangle> _engineStateObserver;

        public EyeTrackingScreenBoundsProvider(IContext context)
        {
            _engineStateObserver = new EngineStateObserver<Rectangle>(context, "eyeTracking.screenBounds");
            _engineStateObserver.Changed += EngineStateObserverOnChanged;
            _screenBounds = _engineStateObserver.GetStateValueOrDefault(default(Rectangle));
        }
       
        private void EngineStateObserverOnChanged(object sender, EngineStateValue<Rectangle> engineStateValue)
        {
            // Invalid state values are dropped, so the last valid bounds stay in place.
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
                // Logging comes before this check, so repeated identical values are still logged.
                if (_screenBounds.Equals(value))
                    return;

                _screenBounds = value;

                // The lambda captures the setter's value, so a later update cannot change what
                // this queued event reports.
                Execute.OnUIThreadAsync(() => { TrackedScreenBoundsChanged?.Invoke(this, new ScreenBoundsChangedEventArgs(value.ToNewRectangle())); });
            }
        }

        public event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;

        public void Dispose()
        {
            _engineStateObserver.Changed -= EngineStateObserverOnChanged;
            _engineStateObserver.Dispose();
        }
    }
}
