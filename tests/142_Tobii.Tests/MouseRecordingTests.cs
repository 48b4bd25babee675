using System;
using System.Linq;
using System.Windows;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.EyeTracking;
using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
using Tobii.GazeViewer.Common.Selection;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.InputMethods.MouseTracking;
using Xunit;

namespace Tobii.GazeViewer.InputMethods.Tests
{
    public class MouseRecordingTests
    {
        private const long SamplePeriod = 20000; // 50 Hz, in microseconds

        private readonly MousePositions _mouse = new MousePositions();
        private readonly DisplayArea _displayArea = new DisplayArea();
        private long _time = 1000000;

        [Fact]
        public void RecordingMousePositions_GivesAHeatMapHottestWhereTheyCluster()
        {
            var recorder = new GazeDataRecorder(new CoordinateDataRecorder(_mouse), new MouseFixationRecorder(_mouse, _displayArea));
            recorder.StartRecording("recording");
            Wander(50);
            Dwell(1500, 300, 100);
            Wander(50);
            var stopped = false;
            recorder.StopRecording(() => stopped = true);

            var heatmap = new Heatmap(new Size(960, 540), SettingsStore.Instance, _displayArea);
            foreach (var sample in recorder.RecordedGazeData)
            {
                heatmap.AddData(sample);
            }

            var map = heatmap.GenerateHeatmapImage().ConstructHeatmapForStaticFrame(_time);
            var hottest = (from x in Enumerable.Range(0, map.Width) from y in Enumerable.Range(0, map.Height) select new { x, y })
                .OrderByDescending(p => map[p.x, p.y]).First();

            Assert.True(stopped);
            Assert.Equal(200, recorder.RecordedGazeData.Count());
            Assert.InRange(hottest.x, 745, 755);
            Assert.InRange(hottest.y, 145, 155);
        }

        [Fact]
        public void MouseFixationRecorder_SplitsTheSamplesIntoTheFixationsTheyHold()
        {
            var fixations = new MouseFixationRecorder(_mouse, _displayArea);
            fixations.BeginRecording();
            var start = _time;
            Dwell(480, 270, 25);        // 0.5 s at a quarter of the screen
            Dwell(1440, 270, 5);        // 0.1 s: too short to count
            var third = _time;
            Dwell(960, 810, 30);        // 0.6 s, still going when the recording ends; the sample
                                        // that ends a fixation starts none, so it begins one later
            fixations.EndRecording();

            var found = fixations.ObtainData().ToList();

            Assert.Equal(2, found.Count);
            Assert.Equal(new Point(0.25, 0.25), Round(found[0].NormalizedGazePoint));
            Assert.Equal(start, found[0].Time.Start);
            Assert.Equal(start + 25 * SamplePeriod, found[0].Time.End);
            Assert.Equal(new Point(0.5, 0.75), Round(found[1].NormalizedGazePoint));
            Assert.Equal(third + SamplePeriod, found[1].Time.Start);
            Assert.Equal(third + 29 * SamplePeriod, found[1].Time.End);
        }

        private static Point Round(Point point)
        {
            return new Point(Math.Round(point.X, 2), Math.Round(point.Y, 2));
        }

        /// <summary>
        /// Samples within a few DIU of one spot.
        /// </summary>
        private void Dwell(double x, double y, int samples)
        {
            for (var i = 0; i < samples; i++)
            {
                Sample(x + (i % 3) - 1, y + (i % 2) * 2 - 1);
            }
        }

        /// <summary>
        /// Samples far apart, all over the screen.
        /// </summary>
        private void Wander(int samples)
        {
            var random = new Random(7);
            for (var i = 0; i < samples; i++)
            {
                Sample(random.Next(1920), random.Next(1080));
            }
        }

        private void Sample(double x, double y)
        {
            _mouse.Move(new CoordinateData(_time, true, new DiuPoint(_displayArea.DiuLeft + x, y), new Point(x / 1920, y / 1080)));
            _time += SamplePeriod;
        }

        private sealed class MousePositions : ICoordinateProvider
        {
            public event EventHandler<CoordinateChangedEventArgs> CoordinateChanged;

            public void Move(CoordinateData coordinate)
            {
                CoordinateChanged?.Invoke(this, new CoordinateChangedEventArgs(coordinate));
            }

            public void Dispose()
            {
            }
        }

        private sealed class DisplayArea : IDisplayAreaProvider
        {
            public event EventHandler<EventArgs> DisplayAreaChanged;

            public double DiuHeight => 1080;

            public double DiuWidth => 1920;

            public double DiuTop => 0;

            public double DiuLeft => 1920; // the screen right of the primary one

            public DiuSize DiuSize => new DiuSize(DiuWidth, DiuHeight);

            public int PixelWidth => 1920;

            public int PixelHeight => 1080;

            public Point UpperLeftCornerPixelPoint => new Point(1920, 0);

            public string ScreenDeviceName { get; set; }

            public void Dispose()
            {
            }
        }
    }
}
