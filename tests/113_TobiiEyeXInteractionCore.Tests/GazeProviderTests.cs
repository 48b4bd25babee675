using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    /// <summary>
    /// The gaze manager fed lightly filtered samples (normalized on the tracked display) reports the
    /// gaze point in the pixels of the tracked screen.
    /// </summary>
    public class GazeProviderTests
    {
        private sealed class GazeSubscription : IFilteredCombinedAdvancedGazeSubscription
        {
            public event EventHandler<FilteredCombinedAdvancedGazeData> Data;
            public StreamType StreamType => StreamType.FilteredCombinedAdvancedGaze;
            public void Feed(FilteredCombinedAdvancedGazeData sample) => Data?.Invoke(this, sample);
            public void Dispose() { }
        }

        private sealed class Streams : IStreamManager
        {
            public readonly GazeSubscription Gaze = new GazeSubscription();
            public IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null) => Gaze;
            public IStreamCapability GetCapability(StreamType streamType) => null;
            public Dictionary<StreamType, int> StreamsSubscribed() => new Dictionary<StreamType, int>();
            public void Dispose() { }
        }

        /// <summary>
        /// Two 1920 x 1080 screens side by side; the tracker is on the right one.
        /// </summary>
        private sealed class TwoScreens : IEyeTrackingScreenProvider
        {
            public IScreenAndDisplayConfiguration Current { get; } = new ScreenAndDisplayConfiguration(new[]
            {
                Screen("Left", true, new Rectangle(0, 0, 1920, 1080)),
                Screen("Right", false, new Rectangle(1920, 0, 1920, 1080)),
            });

            public int TrackedScreenIndex => 1;
            public event EventHandler<TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged { add { } remove { } }
            public void Dispose() { }

            private static ScreenInformation Screen(string name, bool primary, Rectangle bounds)
            {
                return new ScreenInformation(name, primary, bounds, new Vector2(96, 96), new Vector2(96, 96), new Size(500, 280),
                    new Vector2(3.8, 3.8), new Vector2(1, 1), bounds, new IDisplayDevice[] { new DisplayDevice(name, name, false, null) },
                    MonitorRotation.Identity);
            }
        }

        [Fact]
        public void A_fed_sample_is_reported_on_the_tracked_screen_and_is_valid_while_fresh()
        {
            var streams = new Streams();
            var screens = new TwoScreens();
            var timestamper = new Timestamper();
            using (var gaze = new GazeProvider(streams, timestamper, screens))
            {
                var received = new List<FilteredCombinedAdvancedGazeData>();
                gaze.LightlyFilteredData += (sender, sample) => received.Add(sample);
                Assert.True(gaze.IsOld);

                var sample = new FilteredCombinedAdvancedGazeData(new Vector2(0.5, 0.25), Validity.Valid,
                    new Timestamp { Value = (long)timestamper.GetTimestampUs() });
                streams.Gaze.Feed(sample);

                Assert.Same(sample, received.Single());
                Assert.Same(sample, gaze.LastLightlyFiltered);
                Assert.True(gaze.IsValid(sample));
                Assert.False(gaze.IsOld);

                var point = gaze.GetSuggestedFixationPoint();
                Assert.Equal(new Vector2(1920 + 960, 270), point);
                var gazedScreen = screens.Current.Screens.Single(s => s.DeviceBounds.Contains(point));
                Assert.Equal("Right", gazedScreen.DeviceName);

                var invalid = new FilteredCombinedAdvancedGazeData(new Vector2(0.5, 0.5), Validity.Invalid,
                    new Timestamp { Value = (long)timestamper.GetTimestampUs() });
                streams.Gaze.Feed(invalid);
                Assert.True(gaze.IsOld);
            }
        }
    }
}
