/*
 * Assembles the mouse-driven parts of a gaze source. One display-area provider, the shared
 * TimeProvider instance and a mouse coordinate provider are created up front. The fixation
 * recorder, gaze recorder and user-name provider are created on first access and reused
 * afterwards. Both recorders subscribe to the same coordinate provider, so its sampling timer runs
 * while either of them is recording.
 */
namespace Tobii.GazeViewer.InputMethods.MouseTracking
{
    using Common;
    using Common.DisplayAreaHandling;
    using Common.EyeTracking.GazePlots.FixationFilters;
    using Common.Selection;
    using Common.Time;
    using ZalreRia.SharedComponents.Utilities;

    public class MouseSourceContext : DisposableBase, ISourceContext
    {
        private readonly DisplayAreaProvider _displayAreaProvider;
        private readonly TimeProvider _timeProvider;
        private readonly ICoordinateProvider _coordinateProvider;
        private IDataRecorder<Fixation> _fixationRecorder;
        private IUserNameProvider _userNameProvider;
        private IDataRecorder<CoordinateData> _coordinateDataRecorder;

        public MouseSourceContext(IDispatcherWrapper dispatcher)
        {
            _displayAreaProvider = new DisplayAreaProvider(dispatcher);
            // The coordinate provider takes its timestamps from this same instance, so recorded
            // times share its elapsed-microsecond scale.
            _timeProvider = TimeProvider.Instance;
            _coordinateProvider = new MouseCoordinateProvider(_displayAreaProvider, _timeProvider);
            EyeTrackerIdentificationProvider = new MouseEyeTrackerIdentificationProvider();
        }

        public ICoordinateProvider CoordinateProvider
        {
            get { return _coordinateProvider; }
        }

        public TimeProvider TimeProvider
        {
            get { return _timeProvider; }
        }

        public IDataRecorder<Fixation> FixationRecorder
        {
            // The recorder gets the same display-area provider as the coordinate provider, so its
            // normalized fixations line up with the normalized samples.
            get { return _fixationRecorder ?? (_fixationRecorder = new MouseFixationRecorder(_coordinateProvider,_displayAreaProvider)); }
        }

        public IUserNameProvider UserNameProvider
        {
            get { return _userNameProvider ?? (_userNameProvider = new MouseUserNameProvider()); }
        }

        public IDataRecorder<CoordinateData> GazeRecorder
        {
            get { return _coordinateDataRecorder ?? (_coordinateDataRecorder = new CoordinateDataRecorder(_coordinateProvider)); }
        }

        public IEyeTrackerIdentificationProvider EyeTrackerIdentificationProvider { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Only the objects created in the constructor are released here.
                _displayAreaProvider.Dispose();
                _coordinateProvider.Dispose();
            }
            base.Dispose(disposeManaged);
        }
    }
}
