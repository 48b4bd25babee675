using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.Experience.Streaming.Api.Tests
{
    public class DisplayGeometryTests
    {
        [Fact]
        public void DecomposingADisplayAreaTiltedBackGivesBackItsTiltAndOffset()
        {
            var deviceGeometry = new DisplayAreaGeometry(0, Vector3.Zero, Vector3.Zero);
            var area = DisplayAreaUtils.ComposeDisplayArea(new DisplayAreaGeometry(-20, new Vector3(0, 15, 0), Vector3.Zero), new Vector2(530, 300));

            var geometry = DisplayAreaUtils.DecomposeDisplayArea(area, deviceGeometry, out var size);

            Assert.Equal(-20, geometry.AngleDegrees, 6);
            Assert.Equal(0, geometry.ExternalOffsetMillimeters.X, 6);
            Assert.Equal(15, geometry.ExternalOffsetMillimeters.Y, 6);
            Assert.Equal(0, geometry.ExternalOffsetMillimeters.Z, 6);
            Assert.Equal(530, size.X, 6);
            Assert.Equal(300, size.Y, 6);
        }

        [Fact]
        public void AShortScreenFarAboveTheTrackedScreenIsNotItsTopNeighbour()
        {
            // The short screen touches only the tall screen on the right, 700 pixels above the
            // tracked screen's top edge.
            var mapper = new DisplayAttentionMapper(new[]
            {
                Screen("tracked", 0, 0, 1920, 1080),
                Screen("right", 1920, -1000, 1920, 2080),
                Screen("short", 0, -900, 1920, 200)
            }, 0);

            Assert.Equal(DisplayAttentionModel.NoScreen, mapper.Map(HeadDirection.Top));
            Assert.Equal(1, mapper.Map(HeadDirection.Right));
        }

        private static ScreenInformation Screen(string name, double left, double top, double width, double height) =>
            new ScreenInformation(name, left == 0 && top == 0, new Rectangle(left, top, width, height), new Vector2(96, 96), new Vector2(96, 96),
                new Size(530, 300), new Vector2(3.6, 3.6), new Vector2(1, 1), new Rectangle(left, top, width, height),
                new[] { new DisplayAttentionTests.FakeDisplayDevice(name) }, MonitorRotation.Identity);
    }
}
