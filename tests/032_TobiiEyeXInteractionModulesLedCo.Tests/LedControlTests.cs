using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.LedControl;
using Tobii.EyeX.Interaction.Modules.LedControl.Animation;
using Tobii.EyeX.Interaction.Modules.LedControl.Device;
using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;
using Xunit;

// LedControl keeps its access holder in static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.EyeX.Interaction.Modules.LedControl.Tests
{
    /// <summary>
    /// A clock the test advances by hand.
    /// </summary>
    internal sealed class ManualTicks : ITickProvider
    {
        private Tick _receiver;
        private TimeSpan _total;

        public bool Start(double targetFrequency, Tick receiver)
        {
            if (_receiver != null)
            {
                return false;
            }

            _receiver = receiver;
            return true;
        }

        public bool Stop()
        {
            var wasRunning = _receiver != null;
            _receiver = null;
            return wasRunning;
        }

        public void Advance(TimeSpan elapsed)
        {
            _total += elapsed;
            _receiver?.Invoke(_total, elapsed);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// No USB lighting device is attached.
    /// </summary>
    internal sealed class NoDevices : IDeviceDiscovery
    {
        public bool Refresh() => false;
        public bool FindDevice(DeviceIdentifier deviceIdentifier) => false;
    }

    public class AnimationTests
    {
        private static readonly Color Black = Color.FromRgb(0, 0, 0);
        private static readonly Color White = Color.FromRgb(1, 1, 1);

        [Fact]
        public void AColorTransitionWritesFromThroughTheMidpointToTo()
        {
            var written = new List<Color>();
            var ticks = new ManualTicks();
            var transition = new ColorTransition(TimeSpan.FromSeconds(1), c => written.Add(c), Black, White, ticks);
            var finished = false;
            transition.AnimationFinished += (s, e) => finished = true;

            transition.Play();
            Assert.Equal(Black, written[written.Count - 1]);

            ticks.Advance(TimeSpan.FromMilliseconds(500));
            Assert.Equal(new Color(128, 128, 128, 255), written[written.Count - 1]);
            Assert.False(finished);

            ticks.Advance(TimeSpan.FromMilliseconds(700));
            Assert.Equal(White, written[written.Count - 1]);
            Assert.True(finished);
            Assert.Equal(Tobii.EyeX.Interaction.Modules.LedControl.Animation.Animation.AnimationState.Stopped, transition.State);
        }

        [Fact]
        public void PlayingFromTheMiddleStartsThereAndFinishesTheRest()
        {
            var written = new List<Color>();
            var ticks = new ManualTicks();
            var transition = new ColorTransition(TimeSpan.FromSeconds(1), c => written.Add(c), Black, White, ticks);
            var finished = false;
            transition.AnimationFinished += (s, e) => finished = true;

            transition.PlayFrom(TimeSpan.FromMilliseconds(500));
            Assert.Equal(new Color(128, 128, 128, 255), written[written.Count - 1]);

            ticks.Advance(TimeSpan.FromMilliseconds(600));
            Assert.Equal(White, written[written.Count - 1]);
            Assert.True(finished);
        }

        [Fact]
        public void AnIntegerKeyFrameAnimationAQuarterInHoldsAQuarterOfTheWay()
        {
            var value = new IntegerValue(0);
            var written = new List<int>();
            var animation = new KeyFrameAnimation<int>(value.Readable, v => { value.Value = v; lock (written) { written.Add(v); } }, value.Lerp,
                new KeyFrame<int>(TimeSpan.Zero, 0), new KeyFrame<int>(TimeSpan.FromSeconds(1000), 100));

            animation.Play();
            animation.JumpTo(TimeSpan.FromSeconds(250));
            animation.Stop();
            animation.Dispose();

            Assert.Contains(25, written);
            Assert.DoesNotContain(75, written);
        }

        [Fact]
        public void AnEaseInKeyFrameHalfwayHoldsLessThanHalfOfTheWay()
        {
            var value = new IntegerValue(0);
            var animation = new KeyFrameAnimation<int>(value.Readable, v => value.Value = v, value.Lerp,
                new KeyFrame<int>(TimeSpan.Zero, 0), new KeyFrame<int>(TimeSpan.FromSeconds(1000), 100, InterpolationCurves.EaseIn));

            animation.Play();
            animation.JumpTo(TimeSpan.FromSeconds(500));
            animation.Stop();
            animation.Dispose();

            Assert.Equal(29, value.Value);
        }

        [Fact]
        public void AFadeOutsideZeroToOneIsRefused()
        {
            var shape = new Rectangle(0, 0, 1, 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => new FadeTransition(TimeSpan.FromSeconds(1), 0f, 1.5f, shape, new ManualTicks()));
        }
    }

    public class AccessTests
    {
        [Fact]
        public void TheNewestControlHoldsAccessAndHandsItBackWhenDisposed()
        {
            LedControl.SetCustomDeviceDiscovery(new NoDevices());
            using (var first = LedControl.Create())
            {
                Assert.True(first.HasAccess());
                var firstLost = false;
                var firstRegained = false;
                first.AccessLost += (s, e) => firstLost = true;
                first.AccessAquired += (s, e) => firstRegained = true;

                var second = LedControl.Create();
                Assert.True(firstLost);
                Assert.False(first.HasAccess());
                Assert.True(second.HasAccess());
                Assert.False(first.SetColor(Color.FromRgb(1, 0, 0)));

                second.Dispose();
                Assert.True(firstRegained);
                Assert.True(first.HasAccess());
                Assert.True(first.SetColor(Color.FromRgb(1, 0, 0)));
            }
        }
    }

    public class PaintingTests
    {
        /// <summary>
        /// A picture of one row of pixels.
        /// </summary>
        private sealed class Row : IBitmap
        {
            private readonly Color[] _pixels;

            public Row(params Color[] pixels)
            {
                _pixels = pixels;
            }

            public int Width => _pixels.Length;
            public int Height => 1;
            public Color GetPixel(int x, int y) => _pixels[y * Width + x];
        }

        [Fact]
        public void AProportionalTextureShowsItsLastPixelAtTheShapesFarEdge()
        {
            var red = Color.FromRgb(1, 0, 0);
            var blue = Color.FromRgb(0, 0, 1);
            var brush = new TextureBrush(new Tobii.JalmeTro.Interaction.Modules.LedControl.Bounds(0, 0, 1, 1), true, new Row(red, blue));
            var shape = new Tobii.JalmeTro.Interaction.Modules.LedControl.Bounds(0, 0, 10, 10);

            Assert.Equal(red, brush.GetColor(shape, new Vector2(0, 0)));
            Assert.Equal(blue, brush.GetColor(shape, new Vector2(10, 10)));
        }

        [Fact]
        public void AShearedRectangleIsHitAndBoundedWhereItWasShearedTo()
        {
            var shape = new Rectangle(0, 0, 10, 10) { ShearX = 1 };

            Assert.True(shape.ContainsPoint(13, 9));
            Assert.False(shape.ContainsPoint(1, 9));
            Assert.Equal(-5f, shape.Bounds.Min.X, 3);
            Assert.Equal(15f, shape.Bounds.Max.X, 3);
        }

        [Fact]
        public void ARotatedRectangleMovedAfterAHitTestTurnsAboutItsNewCentre()
        {
            var shape = new Rectangle(0, 0, 10, 2) { RotationAngleDegrees = 90 };
            Assert.True(shape.ContainsPoint(5, 5));

            shape.X = 20;

            Assert.True(shape.ContainsPoint(25, 5));
        }

        [Fact]
        public void HalfTransparentPaintOverAnOpaqueColourMixesAndStaysOpaque()
        {
            var red = Color.FromRgba(1, 0, 0, 0.5f);
            var black = Color.FromRgb(0, 0, 0);

            var blended = AlphaBlending.Blend(red, black);

            Assert.Equal(255, blended.A);
            Assert.InRange(blended.R, 127, 128);
            Assert.Equal(0, blended.G);
        }
    }
}
