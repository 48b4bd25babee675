using System.Linq;
using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
using Xunit;

namespace Tobii.GazeViewer.Common.Tests
{
    public class HeatmapImageTests
    {
        private const int Width = 60;
        private const int Height = 20;

        [Fact]
        public void SeekingBackTwiceGivesTheMapOfTheSamplesBeforeTheFrame()
        {
            var image = new HeatmapImage(Width, Height, 1, new HeatmapBrush(2), Samples(10));
            image.ConstructHeatmapForStaticFrame(85);

            var map = image.ConstructHeatmapForStaticFrame(75);

            var expected = new HeatmapImage(Width, Height, 1, new HeatmapBrush(2), Samples(7)).ConstructHeatmapForStaticFrame(75);
            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < Height; y++)
                {
                    Assert.Equal(expected[x, y], map[x, y], 9);
                }
            }
        }

        [Fact]
        public void GazeFarRightOfOrBelowTheMapLeavesTheMapEmpty()
        {
            var image = new HeatmapImage(Width, Height, 1, new HeatmapBrush(2), new[] { new TimestampedPoint(10, Width + 10, 5), new TimestampedPoint(20, 5, Height + 10) });

            var map = image.ConstructHeatmapForStaticFrame(20);

            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < Height; y++)
                {
                    Assert.Equal(0, map[x, y]);
                }
            }
        }

        // One sample every 10 time units, each 5 pixels further right.
        private static TimestampedPoint[] Samples(int count)
        {
            return Enumerable.Range(1, count).Select(i => new TimestampedPoint(10 * i, 5 * i, 10)).ToArray();
        }
    }
}
