/*
 * Turns the coordinate stream into fixations by growing a running average point while samples stay
 * near it, and closing the fixation when a sample strays. Only runs lasting at least 200 ms are
 * kept, each stored as its averaged point normalized to the display area together with its start
 * and end timestamps. EndRecording closes any open run. Reset clears only the stored fixations,
 * not a run in progress.
 */
namespace Tobii.GazeViewer.InputMethods.MouseTracking
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Common;
    using Common.DisplayAreaHandling;
    using Common.EyeTracking.GazePlots.FixationFilters;
    using Common.Selection;
    using Common.Time;

    public class MouseFixationRecorder : IDataRecorder<Fixation>
    {
        private readonly ICoordinateProvider _coordinateProvider;
        private readonly IDisplayAreaProvider _displayAreaProvider;
        private readonly List<Fixation> _fixations;

        private DiuPoint _fixationPoint;
        /// <summary>
        /// Number of samples averaged into _fixationPoint; zero means no fixation is open.
        /// </summary>
        private int _fixationStreamCount;
        private long _fixationStart;
        private long _fixationEnd;

        public MouseFixationRecorder(ICoordinateProvider coordinateProvider, IDisplayAreaProvider displayAreaProvider)
        {
            _coordinateProvider = coordinateProvider;
            _displayAreaProvider = displayAreaProvider;
            _fixations = new List<Fixation>();
        }

        public void Reset()
        {
            _fixations.Clear();
        }

        public void BeginRecording()
        {
            _coordinateProvider.CoordinateChanged += CoordinateChangedHandler;
        }

        public void EndRecording()
        {
            _coordinateProvider.CoordinateChanged -= CoordinateChangedHandler;
            EndFixation();
        }

        public IEnumerable<Fixation> ObtainData()
        {
            return _fixations;
        }

        private void CoordinateChangedHandler(object sender, CoordinateChangedEventArgs e)
        {
            var newCoordinate = e.NewCoordinate.DisplayAreaCoordinate;
            double newX = newCoordinate.X;
            double newY = newCoordinate.Y;
            long newTimeStamp = e.NewCoordinate.Timestamp;

            // The end moves on every sample, including one that breaks the run, so a closed
            // fixation ends at the first outlying sample's time; that outlying sample does not
            // start the next run, the sample after it does.
            _fixationEnd = newTimeStamp; // Always new end
            // With no open run, the sample becomes the start point and start time of a new one.
            if (_fixationStreamCount <= 0)
            {
                _fixationStart = newTimeStamp;
                _fixationPoint = newCoordinate;
                _fixationStreamCount++;
            }
            else if (Math.Abs(newX - _fixationPoint.X) < 10 &&
                Math.Abs(newY - _fixationPoint.Y) < 10)
            {
                // Below fixation threshold - Close enough to existing, average it with previous
                var sum = ((_fixationStreamCount * _fixationPoint.X) + newCoordinate.X);
                // Running mean against the current average, accepted only when both axes differ by
                // under 10 units; e.g. with count 3, mean X 100 and new X 104: (300 + 104) / 4 =
                // 101.
                var sum2 = ((_fixationStreamCount * _fixationPoint.Y) + newCoordinate.Y);
                _fixationStreamCount++;
                _fixationPoint = new DiuPoint(sum / _fixationStreamCount, sum2 / _fixationStreamCount);
            }
            else
            {
                // Outside fixation threshold - Terminate existing
                EndFixation();
            }
        }

        private void EndFixation()
        {
            // A run with no samples, or one whose timestamps span less than 200 ms converted by
            // ToMicrosecondTime, is discarded without a record.
            if (_fixationStreamCount > 0 &&
                _fixationEnd - _fixationStart >= TimeSpan.FromMilliseconds(200).ToMicrosecondTime())
            {
                _fixations.Add(
                    new Fixation(NormalizeDiuPoint(_fixationPoint),
                    new TimeInterval(_fixationStart, _fixationEnd)));
            }

            // Reset in every case, so the next sample opens a fresh run.
            _fixationStreamCount = 0;
        }

        private Point NormalizeDiuPoint(DiuPoint fixationPoint)
        {
            // Relative to the display area, as the coordinate provider normalizes the samples.
            var X = (fixationPoint.X - _displayAreaProvider.DiuLeft) / _displayAreaProvider.DiuWidth;
            // Example: DiuTop 0, DiuHeight 1000 and an averaged Y of 250 give 0.25.
            var Y = (fixationPoint.Y - _displayAreaProvider.DiuTop) / _displayAreaProvider.DiuHeight;
            return new Point(X, Y);
        }
    }
}
