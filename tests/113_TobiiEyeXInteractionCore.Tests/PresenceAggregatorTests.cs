using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    /// <summary>
    /// A presence aggregator of the foundation's factory over the presence sensor and the ambient
    /// light sensor, whose missing sensor puts the aggregator in error.
    /// </summary>
    public class PresenceAggregatorTests
    {
        private sealed class PresenceSubscription : IPresenceSubscription
        {
            public event EventHandler<PresenceData> Data;
            public StreamType StreamType => StreamType.Presence;
            public void Feed(PresenceStatus status) => Data?.Invoke(this, new PresenceData { Status = status });
            public void Dispose() { }
        }

        private sealed class AmbientLightSubscription : IAmbientLightLevelSubscription
        {
            public event EventHandler<AmbientLightLevelData> Data;
            public StreamType StreamType => StreamType.AmbientLightLevel;
            public void Feed(AmbientLightLevelStatus status) => Data?.Invoke(this, new AmbientLightLevelData { Status = status });
            public void Dispose() { }
        }

        private sealed class Streams : IStreamManager
        {
            public readonly PresenceSubscription Presence = new PresenceSubscription();
            public readonly AmbientLightSubscription AmbientLight = new AmbientLightSubscription();
            public IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null) =>
                streamType == StreamType.Presence ? (IStreamSubscription)Presence : AmbientLight;
            public IStreamCapability GetCapability(StreamType streamType) => null;
            public Dictionary<StreamType, int> StreamsSubscribed() => new Dictionary<StreamType, int>();
            public void Dispose() { }
        }

        /// <summary>
        /// Only the HID provider, which these aggregators leave out, asks for input.
        /// </summary>
        private sealed class NoInput : ILastInputProvider
        {
            public uint GetCurrentInputTimeTicks() => 0;
            public void IgnoreInputForInterval(int ignoreInputTimeMs) { }
        }

        [Fact]
        public void After_a_restart_in_error_each_sensor_report_is_aggregated_once()
        {
            var streams = new Streams();
            var container = new WindsorContainer();
            container.Register(
                Component.For<IStreamManager>().Instance(streams),
                Component.For<ILastInputProvider>().Instance(new NoInput()),
                Component.For<ITimerFactory>().ImplementedBy<DefaultTimerFactory>());
            container.Install(new FoundationInstaller(new Tobii.Interaction.Host()));
            var reports = new ConcurrentQueue<AggregatedPresenceInfo>();
            using (var aggregator = container.Resolve<IPresenceAggregatorFactory>().Create(
                new List<StreamType> { StreamType.Presence, StreamType.AmbientLightLevel }, reports.Enqueue))
            {
                aggregator.Start();
                streams.AmbientLight.Feed(AmbientLightLevelStatus.NotSupported);
                Assert.True(TestSupport.WaitUntil(() => reports.Any(report => report.Error)), "in error");
                aggregator.Stop();

                // Started again, the sensor is back: one presence report gives one aggregated report.
                aggregator.Start();
                streams.AmbientLight.Feed(AmbientLightLevelStatus.Good);
                Assert.True(TestSupport.WaitUntil(() => reports.Any(report => !report.Error)), "out of error");
                streams.Presence.Feed(PresenceStatus.Present);
                Assert.True(TestSupport.WaitUntil(() => reports.Count(report => report.Status == GenericPresenceInfo.PresenceStatus.Present) >= 1), "present");
                Thread.Sleep(500);
                Assert.Equal(1, reports.Count(report => report.Status == GenericPresenceInfo.PresenceStatus.Present));
            }
        }
    }
}
