/*
 * Samples the mouse cursor on a dispatcher timer and publishes each sample as a coordinate with a
 * microsecond timestamp. Each coordinate carries both the point from ToDiuPoint and that point
 * normalized to the display area. The timer runs only while CoordinateChanged has at least one
 * handler: the first subscription hooks and starts it, and removing the last one stops and unhooks
 * it. Each tick stores the sample in LastCoordinate before raising the event, and Dispose stops
 * the timer whether or not handlers remain.
 */
namespace Tobii.GazeViewer.InputMethods.MouseTracking
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Common;
    using Common.DisplayAreaHandling;
    using Common.Selection;
    using Common.Time;
    using ZalreRia.SharedComponents.Utilities;

    /// <summary>
    /// This class acts as a CoordinateProvider suitable for a gaze system source, by
    /// periodically sampling the mouse cursor position.
    /// </summary>
    public sealed class MouseCoordinateProvider : DisposableBase, ICoordinateProvider
    {
        /// <summary>
        /// Default sampling rate in ticks per second, used by the two-argument constructor; 50
        /// gives a 20 ms interval.
        /// </summary>
        private const int SimulatedTrackingFrequency = 50;
        private readonly DispatcherTimer _timer;
        private readonly IDisplayAreaProvider _displayAreaProvider;
        private readonly TimeProvider _timeProvider;
        private EventHandler<CoordinateChangedEventArgs> _coordinateChanged;

        public MouseCoordinateProvider(IDisplayAreaProvider displayAreaProvider, double updateFrequency, TimeProvider timeProvider)
        {
            _displayAreaProvider = displayAreaProvider;
            // The interval is the reciprocal of updateFrequency, e.g. 50 gives 0.02 s; the timer
            // stays stopped until the first subscription.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.0 / updateFrequency) };
            _timeProvider = timeProvider;
        }

        public MouseCoordinateProvider(IDisplayAreaProvider displayAreaProvider, TimeProvider timeProvider)
            : this(displayAreaProvider, SimulatedTrackingFrequency, timeProvider)
        {
        }

        event EventHandler<CoordinateChangedEventArgs> ICoordinateProvider.CoordinateChanged
        {
            add
            {
                // Hooking only when no handler exists keeps OnTick attached once, however many
                // subscribers join.
                if (_coordinateChanged == null)
                {
                    _timer.Tick += OnTick;
                    _timer.Start();
                }

                _coordinateChanged += value;
            }

            remove
            {
                _coordinateChanged -= value;
                // Once the last handler is gone the timer stops, and LastCoordinate keeps the
                // final sample until a new subscriber restarts sampling.
                if (_coordinateChanged == null)
                {
                    _timer.Stop();
                    _timer.Tick -= OnTick;
                }
            }
        }

        public CoordinateData LastCoordinate { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Stops the timer and unhooks the tick.
                _timer.Stop();
                _timer.Tick -= OnTick;
            }
            base.Dispose(disposeManaged);
        }

        private void OnTick(object sender, EventArgs eventArgs)
        {
            var diuPoint = CursorUtils.CurrentCursorPosition().ToDiuPoint();
            // The display area's left and top edges map to 0 and its right and bottom edges to 1,
            // and a cursor outside the area gives values outside that range; e.g. DiuLeft 100,
            // DiuWidth 800 and X 500 give 0.5.
            var normalizedPoint = new Point((diuPoint.X - _displayAreaProvider.DiuLeft) / _displayAreaProvider.DiuWidth,
                (diuPoint.Y - _displayAreaProvider.DiuTop) / _displayAreaProvider.DiuHeight);
            var timeStamp = _timeProvider.ElapsedMicroseconds;
            LastCoordinate = new CoordinateData(timeStamp, true, diuPoint, normalizedPoint);

            if (_coordinateChanged != null)
            {
                _coordinateChanged(this, new CoordinateChangedEventArgs(LastCoordinate));
            }
        }
    }
}
