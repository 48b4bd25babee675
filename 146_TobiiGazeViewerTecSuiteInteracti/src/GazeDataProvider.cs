/*
 * Turns each raw gaze sample from the tec suite client into a GazeData and raises GazeDataChanged
 * on the dispatcher thread. The provider stays subscribed to the client's RawGazeData event only
 * while GazeDataChanged has at least one listener. For each sample, an eye reported as Validity4
 * or not tracked is dropped, and each other eye is smoothed by its own ComplementaryFilter. The
 * remaining points are averaged and scaled to the display area size and to the display plane size.
 * If the client is paused or neither eye gives a point without NaN, a sample with NaN coordinates
 * and IsValid false is raised instead.
 */
namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.Time;
    using ZalreRia.SharedComponents.Utilities;

    /// <summary>
    /// Provides gaze data received from the tec suite client.
    /// </summary>
    public class GazeDataProvider : DisposableBase, IGazeDataProvider
    {
        private readonly IDispatcherWrapper _dispatcher;

        private readonly ITecSuiteClient _tecSuiteClient;

        private readonly TimeProvider _timeProvider;

        private readonly IDisplayAreaProvider _displayAreaProvider;

        private readonly IDisplayPlaneProvider _displayPlaneProvider;

        /// <summary>
        /// Each eye gets its own filter because the filter keeps its last output. One shared filter
        /// would blend left-eye and right-eye positions together.
        /// </summary>
        private readonly ILowPassFilter _lowPassLeft;

        private readonly ILowPassFilter _lowPassRight;

        /// <summary>
        /// The gaze data changed.
        /// </summary>
        private EventHandler<GazeDataChangedEventArgs> _gazeDataChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GazeDataProvider"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The Dispatcher to use for posting events.
        /// </param>
        /// <param name="tecSuiteClient">
        /// The tec suite client.
        /// </param>
        /// <param name="timeProvider">
        /// An object representing a timer.
        /// </param>
        /// <param name="displayAreaProvider">
        /// The Provider of the DisplayArea information.
        /// </param>
        /// <param name="displayPlaneProvider">
        /// An object that is providing information about the current DisplayPlane.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// dispatcher is null. 
        /// </exception>
        public GazeDataProvider(
            IDispatcherWrapper dispatcher,
            ITecSuiteClient tecSuiteClient,
            TimeProvider timeProvider,
            IDisplayAreaProvider displayAreaProvider,
            IDisplayPlaneProvider displayPlaneProvider)
        {
            // The dispatcher is needed because OnGazeDataChanged calls it on every sample.
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            this._dispatcher = dispatcher;
            this._tecSuiteClient = tecSuiteClient;
            this._timeProvider = timeProvider;
            this._displayAreaProvider = displayAreaProvider;
            this._displayPlaneProvider = displayPlaneProvider;

            // Each filter reads its strength and threshold from the settings store here, once, so
            // later changes to those settings do not reach this provider.
            this._lowPassRight = new ComplementaryFilter();
            this._lowPassLeft = new ComplementaryFilter();
        }

        /// <summary>
        /// Triggered when valid gazedata is received.
        /// </summary>
        public event EventHandler<GazeDataChangedEventArgs> GazeDataChanged
        {
            add
            {
                // The provider hooks into the client only when the first listener is added. With
                // no listeners, samples are not processed and the filters do not advance.
                if (this._gazeDataChanged == null)
                {
                    this._tecSuiteClient.RawGazeData += this.TecSuiteClientOnRawGazeData;
                }

                this._gazeDataChanged += value;
            }

            remove
            {
                this._gazeDataChanged -= value;

                // The provider unhooks once the last listener has been removed.
                if (this._gazeDataChanged == null)
                {
                    this._tecSuiteClient.RawGazeData -= this.TecSuiteClientOnRawGazeData;
                }
            }
        }

        /// <summary>
        /// Dispose the resources reference by this instance, such as event handlers.
        /// </summary>
        /// <param name="disposeManaged">
        /// Indicates whether managed resources should be disposed.
        /// </param>
        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Unhooks from the client whatever the listener count is. Handlers stay in
                // _gazeDataChanged, but no further samples arrive.
                this._tecSuiteClient.RawGazeData -= this.TecSuiteClientOnRawGazeData;
            }
        }

        /// <summary>
        /// Raises the <see cref="GazeDataChanged"/> event.
        /// </summary>
        /// <param name="gazeData">
        /// The latest calculated gaze point on screen.  If the gazePoint is invalid the DisplayPlaneCoordinate 
        /// should be the NaN point and IsValid should be false.
        /// </param>
        protected virtual void OnGazeDataChanged(GazeData gazeData)
        {
            // Samples can arrive on another thread. The call re-posts itself to the dispatcher at
            // Send priority and returns, so handlers run only on the dispatcher thread.
            if (!this._dispatcher.CheckAccess())
            {
                this._dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<GazeData>(this.OnGazeDataChanged), gazeData);
                return;
            }

            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var gazeDataChanged = this._gazeDataChanged;

            if (gazeDataChanged != null)
            {
                gazeDataChanged(this, new GazeDataChangedEventArgs(gazeData));
            }
        }

        private static bool IsValidGazePoint(bool isPaused, bool foundLeftEye, bool foundRightEye, Point leftEyeGazePoint, Point rightEyeGazePoint)
        {
            // An eye counts only if it was found and neither coordinate is NaN. Pause overrides
            // both eyes.
            var validLeftEye = foundLeftEye && !double.IsNaN(leftEyeGazePoint.X) && !double.IsNaN(leftEyeGazePoint.Y);
            var validRightEye = foundRightEye && !double.IsNaN(rightEyeGazePoint.X) && !double.IsNaN(rightEyeGazePoint.Y);

            return !isPaused && (validLeftEye || validRightEye);
        }

        private static Point GetAverageFractionalPoint(bool foundLeftEye, bool foundRightEye, Point leftEyeGazePoint, Point rightEyeGazePoint)
        {
            Point averageCoordinates;
            // Example: left (0.2, 0.4) and right (0.4, 0.6) average to (0.3, 0.5). With only one
            // eye found, that eye's point is used unchanged.
            if (foundLeftEye && foundRightEye)
            {
                var averageX = (leftEyeGazePoint.X + rightEyeGazePoint.X) / 2.0;
                var averageY = (leftEyeGazePoint.Y + rightEyeGazePoint.Y) / 2.0;
                averageCoordinates = new Point(averageX, averageY);
            }
            else if (foundLeftEye)
            {
                averageCoordinates = leftEyeGazePoint;
            }
            else if (foundRightEye)
            {
                averageCoordinates = rightEyeGazePoint;
            }
            else
            {
                averageCoordinates = new Point(double.NaN, double.NaN);
            }

            return averageCoordinates;
        }

        private static Point ProjectAtPlane(Size plane, bool foundLeftEye, bool foundRightEye, Point leftEyeGazePoint, Point rightEyeGazePoint)
        {
            var fractionalPoint = GetAverageFractionalPoint(foundLeftEye, foundRightEye, leftEyeGazePoint, rightEyeGazePoint);

            var planeProjectedCoordinate = new Point();

            // The result is the fractional point scaled by the plane size and rounded with
            // Math.Round's default, which rounds halves to even. Example: width 1920 and X 0.3
            // give 576.
            planeProjectedCoordinate.X = Math.Round(plane.Width * fractionalPoint.X);
            planeProjectedCoordinate.Y = Math.Round(plane.Height * fractionalPoint.Y);
            return planeProjectedCoordinate;
        }

        private static double GetAverageDistance(bool foundLeftEye, bool foundRightEye, double distanceLeftEye, double distanceRightEye)
        {
            var distance = 0.0;
            // divisor counts the found eyes, so it is 0, 1 or 2. Example: 600 and 620 with both
            // eyes found give 610. With no eye found the method returns NaN instead of dividing by
            // zero.
            var divisor = 0;
            if (foundLeftEye)
            {
                distance += distanceLeftEye;
                ++divisor;
            }

            if (foundRightEye)
            {
                distance += distanceRightEye;
                ++divisor;
            }

            if (divisor == 0)
            {
                return double.NaN;
            }

            distance /= divisor;
            return distance;
        }

        private void TecSuiteClientOnRawGazeData(object sender, RawGazeCoordinateEventArgs e)
        {
            var leftEyeGazePoint = e.LeftEyeGazePosition;
            bool foundLeftEye = true;
            var rightEyeGazePoint = e.RightEyeGazePosition;
            bool foundRightEye = true;
            var nanPoint = new Point(double.NaN, double.NaN);

            var distanceLeftEye = e.DistanceLeftEye;
            var distanceRightEye = e.DistanceRightEye;

            // The timestamp comes from the local time provider when the sample arrives, not from
            // the sample itself.
            var timestamp = this._timeProvider.ElapsedMicroseconds;

            var isPaused = this._tecSuiteClient.EyeControlInteractionMode == EyeControlInteractionMode.Paused;

            // A dropped eye is given a NaN point and its filter is not called. The filter's stored
            // previous point therefore stays at that eye's last accepted sample.
            if (e.ValidityLeftEye == EyeValidity.Validity4 ||
               !this._tecSuiteClient.IsTrackingLeftEye)
            {
                foundLeftEye = false;
                leftEyeGazePoint = nanPoint;
            }
            else
            {
                // Filtering happens before the pause and validity test, so filter state advances
                // even while the client is paused.
                leftEyeGazePoint = this._lowPassLeft.Filter(leftEyeGazePoint);
            }

            if (e.ValidityRightEye == EyeValidity.Validity4 ||
                !this._tecSuiteClient.IsTrackingRightEye)
            {
                foundRightEye = false;
                rightEyeGazePoint = nanPoint;
            }
            else
            {
                rightEyeGazePoint = this._lowPassRight.Filter(rightEyeGazePoint);
            }

            GazeData newGazeData;
            if (IsValidGazePoint(isPaused, foundLeftEye, foundRightEye, leftEyeGazePoint, rightEyeGazePoint))
            {
                // The same filtered eye points are projected twice: onto the display area size in
                // device units, and onto the plane size in millimetres. The normalized coordinate
                // is the unrounded average.
                var areaProjectedCoordinate =
                    new DiuPoint(ProjectAtPlane(this._displayAreaProvider.DiuSize.ToSize(), foundLeftEye, foundRightEye, leftEyeGazePoint, rightEyeGazePoint));

                var planeProjectedCoordinate = ProjectAtPlane(this._displayPlaneProvider.MillimeterSize, foundLeftEye, foundRightEye, leftEyeGazePoint, rightEyeGazePoint);

                var normalizedCoordinate = GetAverageFractionalPoint(foundLeftEye, foundRightEye, leftEyeGazePoint, rightEyeGazePoint);

                // Distance is averaged only over the eyes that were found, matching the eyes used
                // for the coordinates.
                var distance = GetAverageDistance(foundLeftEye, foundRightEye, distanceLeftEye, distanceRightEye);

                newGazeData = new GazeData(areaProjectedCoordinate, planeProjectedCoordinate, normalizedCoordinate, distance, timestamp, true);
            }
            else
            {
                // Invalid samples are still raised, with a real timestamp, so listeners can see
                // gaps in tracking. The recorders in this namespace store these samples, and
                // TecGazeDataRecorder removes them when its data is read.
                var invalidAreaProjectedCoordinate = new DiuPoint(double.NaN, double.NaN);

                newGazeData =
                    new GazeData(
                        invalidAreaProjectedCoordinate,
                        new Point(double.NaN, double.NaN),
                        new Point(double.NaN, double.NaN),
                        double.NaN,
                        timestamp,
                        false);
            }

            // Every sample reaching this handler produces exactly one event, valid or not.
            this.OnGazeDataChanged(newGazeData);
        }
    }
}
