namespace Tobii.GazeSelection.Common.EyeTracking
{
    using System;
    using System.Windows;
    using ZalreRia.SharedComponents.Utilities;

    public class CoordinateChangedEventArgs : EventArgs
    {
        public CoordinateChangedEventArgs(Point coordinate, DateTime timestamp)
        {
            Coordinate = coordinate;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Screen pixels; NaN when there is no gaze.
        /// </summary>
        public Point Coordinate { get; private set; }

        public bool HasCoordinate
        {
            get { return !double.IsNaN(Coordinate.X) && !double.IsNaN(Coordinate.Y); }
        }

        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// The gaze coordinates the workflows follow; none is given while disabled (e.g. while the user
    /// types).
    /// </summary>
    public interface ICoordinateProvider
    {
        event EventHandler<CoordinateChangedEventArgs> CoordinateChanged;

        bool IsEnabled { get; }

        void Enable();

        void Disable();
    }

    /// <summary>
    /// Passes on each sample of the gaze data provider: its gaze point, or NaN for a sample without
    /// one.
    /// </summary>
    public class CoordinateProvider : DisposableBase, ICoordinateProvider
    {
        private readonly IGazeDataProvider _gazeDataProvider;

        public CoordinateProvider(IGazeDataProvider gazeDataProvider)
        {
            _gazeDataProvider = gazeDataProvider;
            IsEnabled = true;
            _gazeDataProvider.GazeDataChanged += OnGazeDataChanged;
        }

        public event EventHandler<CoordinateChangedEventArgs> CoordinateChanged;

        public bool IsEnabled { get; private set; }

        public void Enable()
        {
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }

        protected override void Dispose(bool disposeManaged)
        {
            _gazeDataProvider.GazeDataChanged -= OnGazeDataChanged;
        }

        private void OnGazeDataChanged(object sender, GazeDataChangedEventArgs e)
        {
            if (IsEnabled)
            {
                var coordinate = e.HasGazePoint ? e.GazePoint : new Point(double.NaN, double.NaN);
                CoordinateChanged?.Invoke(this, new CoordinateChangedEventArgs(coordinate, e.Timestamp));
            }
        }
    }
}
