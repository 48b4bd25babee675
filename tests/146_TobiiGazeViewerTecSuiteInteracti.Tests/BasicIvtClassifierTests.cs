using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt;
using Xunit;

namespace Tobii.GazeViewer.TecSuiteInteraction.Tests
{
    /// <summary>
    /// The I-VT classification of gaze velocities (their calculation needs WPF's 3D vectors, which do
    /// not run here).
    /// </summary>
    public class BasicIvtClassifierTests
    {
        private const long SamplePeriod = 16667; // 60 Hz, in microseconds

        private readonly List<GazeVelocity> _velocities = new List<GazeVelocity>();
        private long _time = 5000000;

        [Fact]
        public void SplitsTheSeriesAtTheVelocityThresholdIntoFixationsSaccadesAndLostEyes()
        {
            Samples(0.2, 0.3, 12, 8);       // below 30 degrees a second: fixating
            Samples(0.5, 0.5, 3, 250);      // a saccade
            Samples(0.8, 0.6, 12, 29);
            Samples(double.NaN, double.NaN, 4, float.NaN, false);
            Samples(0.4, 0.7, 10, 2);

            var movements = new BasicIvtClassifier { FixationVelocityThreshold = 30 }.Transform(_velocities).ToList();

            Assert.Equal(new[] { typeof(BasicIvtFixation), typeof(Saccade), typeof(BasicIvtFixation), typeof(EyesNotFound), typeof(BasicIvtFixation) }, movements.Select(m => m.GetType()));
            var fixations = movements.OfType<BasicIvtFixation>().ToList();
            Assert.Equal(new[] { new Point(0.2, 0.3), new Point(0.8, 0.6), new Point(0.4, 0.7) }, fixations.Select(f => f.NormalizedGazePoint));
            // Each boundary lies halfway between the last sample of one movement and the first of the next.
            var start = 5000000L;
            Assert.Equal(start, fixations[0].Interval.Start);
            Assert.Equal(start + 11 * SamplePeriod + SamplePeriod / 2, fixations[0].Interval.End);
            Assert.Equal(start + 14 * SamplePeriod + SamplePeriod / 2, fixations[1].Interval.Start);
            Assert.Equal(_time - SamplePeriod, fixations[2].Interval.End);
        }

        private void Samples(double x, double y, int count, float velocity, bool isValid = true)
        {
            for (var i = 0; i < count; i++)
            {
                var gazeData = new GazeData(new DiuPoint(x * 1920, y * 1080), new Point(x * 510, y * 290), new Point(x, y), 600, _time, isValid);
                _velocities.Add(isValid ? new GazeVelocity(gazeData, velocity) : new GazeVelocity(gazeData));
                _time += SamplePeriod;
            }
        }
    }
}
