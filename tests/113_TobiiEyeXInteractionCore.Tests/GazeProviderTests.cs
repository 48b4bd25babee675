using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice;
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

        private sealed class NoLicence : Tobii.Experience.Streaming.Definitions.ILicenseProvider
        {
            public string Key => string.Empty;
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

        [Fact]
        public void With_both_eyes_tracked_the_gaze_point_lies_between_the_two_eyes()
        {
            // The tracker's streams as the app opens them (the simulated tracker, no licence key)
            // and the tracking device library's stream manager over them.
            using (var wrapperFactory = new StreamEngineWrapperFactory(new ThreadCallerFactory()))
            using (var devicesAndStreams = new StreamEngineApi(new NoLicence(), new DefaultTimerFactory(), new UserNameProvider(), wrapperFactory, false))
            using (var streamManager = new TrackingDeviceContext(devicesAndStreams, new NullLowPowerSensor(), new DefaultTimerFactory()))
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (devicesAndStreams.Devices.Device == null)
                {
                    Assert.True(DateTime.UtcNow < deadline, "The simulated eye tracker did not connect");
                    Thread.Sleep(50);
                }

                using (var gaze = new GazeProvider(streamManager, new Timestamper(), new TwoScreens()))
                {
                    var validSamples = 0;
                    gaze.LightlyFilteredData += (sender, sample) =>
                    {
                        if (sample.Validity == Validity.Valid) Interlocked.Increment(ref validSamples);
                    };

                    // The left eye looks at a quarter of the display's width, the right eye at three
                    // quarters, both at half its height.
                    while (Volatile.Read(ref validSamples) < 3)
                    {
                        Assert.True(DateTime.UtcNow < deadline, "No gaze sample arrived");
                        var now = DateTime.UtcNow.Ticks / 10;
                        SimulatedEyeTracker.Feed(new tobii_gaze_data_t
                        {
                            timestamp_tracker_us = now,
                            timestamp_system_us = now,
                            left = Eye(0.25f),
                            right = Eye(0.75f)
                        });
                        Thread.Sleep(30);
                    }

                    Assert.Equal(new Vector2(1920 + 960, 540), gaze.GetSuggestedFixationPoint());
                }
            }
        }

        private static tobii_gaze_data_eye_t Eye(float x)
        {
            var valid = tobii_validity_t.TOBII_VALIDITY_VALID;
            return new tobii_gaze_data_eye_t
            {
                gaze_origin_validity = valid,
                gaze_origin_from_eye_tracker_mm_xyz = new TobiiVector3 { x = x * 100 - 50, y = 0, z = 600 },
                eye_position_validity = valid,
                eye_position_in_track_box_normalized_xyz = new TobiiVector3 { x = x, y = 0.5f, z = 0.5f },
                gaze_point_validity = valid,
                gaze_point_on_display_normalized_xy = new TobiiVector2 { x = x, y = 0.5f }
            };
        }
    }
}
