namespace Tobii.GazeSelection.TecSuiteInteraction
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Tobii.GazeSelection.Common.EyeTracking;
    using Tobii.GazeSelection.Common.LowLevelHooks;
    using ZalreRia.SharedComponents.Utilities;
    using ZalreRia.SharedComponents.Utilities.Mouse;

    /// <summary>
    /// Gaze samples of the Tec client on the dispatcher's thread. The server sends nothing while it
    /// sees no eyes, so when no sample has come for the timeout a sample without gaze is raised.
    /// While the user moves the mouse, samples are dropped: the mouse has the pointer.
    /// </summary>
    public class GazeDataProvider : DisposableBase, IGazeDataProvider
    {
        private readonly Dispatcher _dispatcher;
        private readonly IEyeTrackingEngineClient _eyeTrackingEngineClient;
        private readonly ILowLevelHooksWrapper _lowLevelHooksWrapper;
        private readonly IEyePositionFilter _eyePositionFilter;
        private readonly DispatcherTimer _starvationTimer;
        private bool _isMouseMoving;

        public GazeDataProvider(Dispatcher dispatcher, IEyeTrackingEngineClient eyeTrackingEngineClient, ILowLevelHooksWrapper lowLevelHooksWrapper,
                                IEyePositionFilter eyePositionFilter, int coordinateStarvationTimeoutInMilliseconds)
        {
            _dispatcher = dispatcher;
            _eyeTrackingEngineClient = eyeTrackingEngineClient;
            _lowLevelHooksWrapper = lowLevelHooksWrapper;
            _eyePositionFilter = eyePositionFilter;
            _starvationTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(coordinateStarvationTimeoutInMilliseconds), DispatcherPriority.Normal, OnStarvation, dispatcher) { IsEnabled = false };

            _eyeTrackingEngineClient.RawGazeData += OnRawGazeData;
            _lowLevelHooksWrapper.MouseOverrideActiveChanged += OnMouseOverrideActiveChanged;
        }

        public event EventHandler<GazeDataChangedEventArgs> GazeDataChanged;

        protected override void Dispose(bool disposeManaged)
        {
            _eyeTrackingEngineClient.RawGazeData -= OnRawGazeData;
            _lowLevelHooksWrapper.MouseOverrideActiveChanged -= OnMouseOverrideActiveChanged;
            _dispatcher.BeginInvoke(new Action(_starvationTimer.Stop));
        }

        private void OnMouseOverrideActiveChanged(object sender, MouseMovementEventArgs e)
        {
            _isMouseMoving = e.IsMoving;
        }

        private void OnRawGazeData(object sender, RawGazeCoordinateEventArgs e)
        {
            if (_isMouseMoving)
            {
                return;
            }

            _dispatcher.BeginInvoke(new Action(() =>
            {
                var eyes = _eyePositionFilter.Filter(e);
                _starvationTimer.Stop();
                _starvationTimer.Start();
                GazeDataChanged?.Invoke(this, new GazeDataChangedEventArgs(e.GazePointData, e.ValidityLeftEye != EyeValidity.Invalid, e.ValidityRightEye != EyeValidity.Invalid,
                                                                           eyes.Item1, eyes.Item2, e.DistanceLeftEye, e.DistanceRightEye, DateTime.UtcNow, true));
            }));
        }

        private void OnStarvation(object sender, EventArgs e)
        {
            _starvationTimer.Stop();
            var none = new Point(double.NaN, double.NaN);
            GazeDataChanged?.Invoke(this, new GazeDataChangedEventArgs(none, false, false, none, none, 0, 0, DateTime.UtcNow, false));
        }
    }
}
