/*
 * Turns raw gaze samples from the eye tracking engine client into GazeDataChangedEventArgs and
 * delivers them on the dispatcher thread. The GazeDataChanged accessors subscribe to RawGazeData
 * only while at least one listener exists. RawGazeDataHandler filters the eye positions and builds
 * the event args. OnGazeDataChanged re-posts itself to the dispatcher when it is called from
 * another thread, and invokes the listeners only once it is on the dispatcher thread.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction
{
    using System;
    using System.Windows.Threading;
    using Tobii.GazeSelection.Common.EyeTracking;
    using ZalreRia.SharedComponents.Utilities;

    public class EyeXGazeDataProvider : DisposableBase, IGazeDataProvider
    {
        private readonly Dispatcher _dispatcher;
        private readonly IEyeTrackingEngineClient _eyeTrackingEngineClient;
        private readonly IEyePositionFilter _eyePositionFilter;

        private EventHandler<GazeDataChangedEventArgs> _gazeDataChanged;

        public EyeXGazeDataProvider(Dispatcher dispatcher, IEyeTrackingEngineClient eyeTrackingEngineClient, IEyePositionFilter eyePositionFilter)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            _dispatcher = dispatcher;
            _eyeTrackingEngineClient = eyeTrackingEngineClient;
            _eyePositionFilter = eyePositionFilter;
        }

        public event EventHandler<GazeDataChangedEventArgs> GazeDataChanged
        {
            add
            {
                // Hooks the engine only for the first subscriber, so a provider with no listeners
                // receives no raw samples.
                if (_gazeDataChanged == null)
                {
                    _eyeTrackingEngineClient.RawGazeData += RawGazeDataHandler;
                }

                _gazeDataChanged += value;
            }

            remove
            {
                _gazeDataChanged -= value;

                // Once the last subscriber leaves, the engine handler is detached; a later add
                // attaches it again.
                if (_gazeDataChanged == null)
                {
                    _eyeTrackingEngineClient.RawGazeData -= RawGazeDataHandler;
                }
            }
        }

        protected virtual void OnGazeDataChanged(GazeDataChangedEventArgs e)
        {
            // A call from any other thread is re-queued at Send priority and then returns, so
            // listeners run only on the dispatcher thread and each sample fires once.
            if (!_dispatcher.CheckAccess())
            {
                // Make sure we empty our dispatching queue before sending additional updates
                _dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<GazeDataChangedEventArgs>(OnGazeDataChanged), e);
                return;
            }

            // Copying the delegate first keeps the null check and the call on the same instance if
            // a listener is removed in between.
            var handler = _gazeDataChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _eyeTrackingEngineClient.RawGazeData -= RawGazeDataHandler;
            }
        }

        private void RawGazeDataHandler(object sender, RawGazeCoordinateEventArgs e)
        {
            // The filter returns a pair whose Item1 and Item2 become the left and right display
            // coordinates passed to listeners.
            var updatedDisplayCoordinates = _eyePositionFilter.Filter(e);

            var gazePointData = e.GazePointData;
            var isLeftsEyeValid = true;
            var isRightEyeValid = true;

            var leftDisplayCoordinates = updatedDisplayCoordinates.Item1;
            var rightDisplayCoordinates = updatedDisplayCoordinates.Item2;
            var distanceLeftEye = e.DistanceLeftEye;
            var distanceRightEye = e.DistanceRightEye;

            // Only EyeValidity.Invalid marks an eye as invalid; any other validity value counts as
            // valid.
            if (e.ValidityLeftEye == EyeValidity.Invalid)
            {
                isLeftsEyeValid = false;
            }
            if (e.ValidityRightEye == EyeValidity.Invalid)
            {
                isRightEyeValid = false;
            }

            // The timestamp is the UTC time at which these args are built here.
            var nugetArgs = new GazeDataChangedEventArgs(gazePointData, isLeftsEyeValid, isRightEyeValid, leftDisplayCoordinates,
                                                         rightDisplayCoordinates, distanceLeftEye, distanceRightEye, DateTime.UtcNow, true);
            OnGazeDataChanged(nugetArgs);
        }
    }
}
