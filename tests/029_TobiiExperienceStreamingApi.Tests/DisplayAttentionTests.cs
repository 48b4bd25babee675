using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.Experience.Streaming.Api.Tests
{
    public class DisplayAttentionTests
    {
        [Fact]
        public void AttentionFollowsTheHeadToTheSecondDisplayAndBack()
        {
            using (var harness = new Harness())
            {
                var streams = harness.Device.DeviceStreams;
                var lowPower = new NullLowPowerSensor();
                var screens = new FakeScreens(Screen("tracked", 0, true, "MONITOR\\TRACKED"), Screen("second", 1920, false, "MONITOR\\SECOND"));
                var attention = new DisplayAttentionStream(
                    new HeadPositionProxyStream(lowPower.LowPowerHeadPose, streams.LowFreqHeadPosition, streams.HeadPose, new DirectInvocationExecutor(), new DirectInvocationExecutor()),
                    new HeadRotationProxyStream(lowPower.LowPowerHeadPose, streams.LowFreqHeadRotation, streams.HeadPose, new DirectInvocationExecutor(), new DirectInvocationExecutor()),
                    streams.DisplayId, harness.Timers, new DirectionAlgorithmFactory(), screens,
                    new DirectInvocationExecutor(), new DirectInvocationExecutor());
                var received = new AttentionReceiver();
                // Attached after the attention stream, so it sees the display id after the stream has.
                var displayIds = 0;
                streams.DisplayId.Publisher.Attach(new InboundEndpoint<DisplayId>(new DirectInvocationExecutor(),
                    id => { Interlocked.Increment(ref displayIds); return Task.CompletedTask; })).GetAwaiter().GetResult();
                attention.Publisher.Attach(received).GetAwaiter().GetResult();

                // The tracker is set up for the left display.
                harness.Device.Devices.Device.SetDisplayId(new DisplayId("MONITOR\\TRACKED", string.Empty, "0", "1.0"));
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref displayIds) > 0, TimeSpan.FromSeconds(10)));

                FeedHeadUntil(harness, 0.0f, () => received.Screen == "tracked");
                FeedHeadUntil(harness, TurnedRight, () => received.Screen == "second");
                FeedHeadUntil(harness, 0.0f, () => received.Screen == "tracked");
            }
        }

        private const float TurnedRight = -0.9f;

        private static void FeedHeadUntil(Harness harness, float yaw, Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"Attention did not move (yaw {yaw})");
                }
                var valid = tobii_validity_t.TOBII_VALIDITY_VALID;
                SimulatedEyeTracker.Feed(new tobii_head_pose_t
                {
                    timestamp_us = DateTime.UtcNow.Ticks / 10,
                    position_validity = valid,
                    position_xyz = new TobiiVector3 { x = 0, y = 0, z = 600 },
                    rotation_x_validity = valid,
                    rotation_y_validity = valid,
                    rotation_z_validity = valid,
                    rotation_xyz = new TobiiVector3 { x = 0, y = yaw, z = 0 }
                });
                Thread.Sleep(30);
                harness.Timers.VirtualTimeProvider.Tick(TimeSpan.FromMilliseconds(30));
            }
        }

        private static ScreenInformation Screen(string name, double left, bool primary, string monitorInstanceId) =>
            new ScreenInformation(name, primary, new Rectangle(left, 0, 1920, 1080), new Vector2(96, 96), new Vector2(96, 96),
                new Size(530, 300), new Vector2(3.6, 3.6), new Vector2(1, 1), new Rectangle(left, 0, 1920, 1040),
                new[] { new FakeDisplayDevice(monitorInstanceId) }, MonitorRotation.Identity);

        private sealed class AttentionReceiver : IReceiver<DisplayAttentionData>
        {
            private volatile string _screen;
            public string Screen => _screen;

            public Task Send(DisplayAttentionData message)
            {
                _screen = message.AttentionScreen?.DeviceName;
                return Task.CompletedTask;
            }
        }

        private sealed class FakeScreens : IScreenManager
        {
            public FakeScreens(params ScreenInformation[] screens) => Current = new ScreenAndDisplayConfiguration(screens);
            public IScreenAndDisplayConfiguration Current { get; }
            public event EventHandler<ScreenAndDisplayConfigurationEventArgs> DisplaySettingsChanged { add { } remove { } }
            public void Dispose() { }
        }

        internal sealed class FakeDisplayDevice : IDisplayDevice
        {
            public FakeDisplayDevice(string instanceId) => DeviceInstanceId = instanceId;
            public string AdapterDeviceName => "\\\\.\\DISPLAY";
            public string DeviceInstanceId { get; }
            public string DeviceInstancePath => DeviceInstanceId;
            public bool SupportsWmiBrightness => false;
            public bool IsRemovable => false;
            public string HardwareId => DeviceInstanceId;
            public Size NativeResolution => new Size(1920, 1080);
            public Size SizeHint => new Size(530, 300);
        }
    }
}
