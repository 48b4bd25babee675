using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Framework.States;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Simulation;
using Xunit;

namespace Tobii.EyeX.EyeTracking.Tests
{
    public class HostingTests
    {
        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        private static EyeTrackingLayer StartTracking()
        {
            EyeTrackingLayer.SetTrackerDisplayArea(EyeTrackingLayer.DisplayArea(-250, 250, 300, 20));
            var layer = new EyeTrackingLayer();
            layer.Enabler.SetClientConnected(true);
            layer.Start();
            Assert.True(WaitFor(() => layer.HostManager.CurrentActiveHost.State == EyeTrackingHostState.Tracking),
                "host state " + layer.HostManager.CurrentActiveHost.State);
            return layer;
        }

        [Fact]
        public void DiscoveredSimulatedTrackerIsHostedUntilTracking()
        {
            using (var layer = StartTracking())
            {
                Assert.Equal(new Uri(SimulatedEyeTracker.Url), layer.HostManager.CurrentActiveHost.Uri);
                Assert.Equal("IS5SIM-000001", layer.HostManager.CurrentActiveHost.EyeTrackerInfo.SerialNumber);
            }
        }

        [Fact]
        public void UserSettingStopsAndResumesTheStream()
        {
            using (var layer = StartTracking())
            {
                var host = layer.HostManager.CurrentActiveHost;
                var samples = new BlockingCollection<RawPresenceData>();
                host.RawPresenceData += (sender, args) => samples.Add(args.RawPresenceData);
                layer.StateManager.SetStateValue("signal.presence.updateSubscriberCount", 1);

                AssertPresentSampleArrives(samples);

                layer.StateManager.SetStateValue("global.eyeTrackingEnabled", false);
                Assert.True(WaitFor(() => layer.StreamState.Presence.SubscriptionCount == 0));
                Assert.True(WaitFor(() => host.State == EyeTrackingHostState.WaitingForEyeTrackingToBecomeEnabled));

                layer.StateManager.SetStateValue("global.eyeTrackingEnabled", true);
                Assert.True(WaitFor(() => host.State == EyeTrackingHostState.Tracking));
                AssertPresentSampleArrives(samples);
            }
        }

        [Fact]
        public void StreamsEnabledTogetherAreEachStarted()
        {
            using (var layer = StartTracking())
            {
                layer.HostManager.CurrentActiveHost.EnableStream(StreamTypeBits.Presence | StreamTypeBits.HeadPose);
                Assert.True(WaitFor(() => layer.StreamState.HeadPose.SubscriptionCount == 1));
            }
        }

        [Fact]
        public void ALayerShutDownWhileDeviceDiscoveryStartsStopsWithoutError()
        {
            // The engine's start signal comes on one thread while the engine may already be shutting down on another.
            for (var i = 0; i < 20; i++)
            {
                var layer = new EyeTrackingLayer();
                var start = Task.Run(() => layer.Start());
                layer.Dispose();
                start.Wait();
                // A start signal that comes after the shut-down starts nothing.
                Assert.False(layer.DeviceManager.Start());
            }
        }

        [Fact]
        public void TurningTheMouseEmulatorOffHandsBackToTheTrackersHost()
        {
            // The mouse emulator reads the cursor through user32; the engine's own no-tracking host stands in for it.
            Composition.Initialize(services => services.AddSingleton(typeof(IEyeTrackingHost), typeof(EyeTrackingHostManager).Assembly.GetType("Tobii.EyeX.EyeTracking.NullHost")));
            try
            {
                using (var layer = StartTracking())
                {
                    layer.StateManager.SetStateValue("global.mouseEyeTrackingEmulatorEnabled", true);
                    Assert.True(WaitFor(() => layer.HostManager.CurrentActiveHost == Composition.ResolveInstance<IEyeTrackingHost>()));

                    layer.StateManager.SetStateValue("global.mouseEyeTrackingEmulatorEnabled", false);
                    Assert.True(WaitFor(() => layer.HostManager.CurrentActiveHost.State == EyeTrackingHostState.Tracking
                        && new Uri(SimulatedEyeTracker.Url).Equals(layer.HostManager.CurrentActiveHost.Uri)));
                }
            }
            finally
            {
                Composition.UnInitialize();
            }
        }

        private static void AssertPresentSampleArrives(BlockingCollection<RawPresenceData> samples)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < deadline)
            {
                SimulatedEyeTracker.FeedUserPresence(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT, 1000);
                if (samples.TryTake(out var sample, 500) && sample.PresenceStatus == PresenceStatus.Present)
                {
                    return;
                }
            }
            Assert.Fail("no presence sample arrived");
        }
    }
}
