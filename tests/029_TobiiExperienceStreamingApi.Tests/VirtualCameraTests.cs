using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Streaming.Actions.ImageModifications;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Streaming.WindowsAdapter;
using Tobii.Experience.Streaming.WindowsAdapter.VCamState;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;
using VCamInterfaceWrapper;
using Xunit;

namespace Tobii.Experience.Streaming.Api.Tests
{
    public class VirtualCameraTests
    {
        [DllImport("VCamInterface.dll")]
        private static extern int GetYUVBufferCount();

        [DllImport("VCamInterface.dll")]
        private static extern int GetLastYUVBuffer(byte[] destination, int maxLength);

        [Fact]
        public void CameraFramesReachTheVirtualCameraResizedOnceAClientStartsIt()
        {
            const string eventName = "StreamingTestsVirtualCamera";
            var timers = new VirtualTimerFactory();
            var camera = new FakeCamera();
            var environment = new Windows11();
            var config = new VirtualCameraConfig { Id = Guid.NewGuid(), Name = "TobiiVirtualCamera", EventName = eventName };
            var manager = new VCamInterfaceManager(new FixedConfig(config), new VCamInterface(),
                new VCamStateWatcher(new EventWaitHandleWrapper()), environment);
            var feature = new VirtualCameraFeature(new VirtualCameraSettings(), new SecondaryCameraImageStream(camera, true),
                new NullStream<UserPresenceData>(), new NullStream<PresenceData>(), new NullStream<AmbientLightLevelData>(),
                new NullStream<FacialLandmarks3dData>(), new NullStream<MultiFaceData>(),
                new VirtualStreamFactory(new CameraImageFactory(new FileSystem()), new FakeLastInput(), timers), timers,
                new ImageModification(), manager,
                new AvatarHost(new CommunicationApiFactory(), new AvatarProcessLocator(), new AvatarProcessRunner()), environment);

            // The driver's events, as the driver creates them.
            using (var started = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + eventName + "_StartEvent"))
            using (new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + eventName + "_StopEvent"))
            using (new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + eventName + "_InitEvent"))
            {
                feature.Start().GetAwaiter().GetResult();
                var framesBefore = GetYUVBufferCount();

                started.Set();
                Assert.True(SpinWait.SpinUntil(() => camera.Subscribed, TimeSpan.FromSeconds(10)));

                // A 640x480 NV12 frame of mid grey with neutral colour.
                var frame = Enumerable.Repeat((byte)128, 640 * 480 * 3 / 2).ToArray();
                for (var i = 0; i < 640 * 480; i++) frame[i] = 200;
                camera.Send(new CameraData { Width = 640, Height = 480, Data = frame });

                Assert.Equal(framesBefore + 1, GetYUVBufferCount());
                var received = new byte[1280 * 720 * 3 / 2];
                Assert.Equal(received.Length, GetLastYUVBuffer(received, received.Length));
                Assert.All(received.Take(1280 * 720), y => Assert.Equal(200, y));
                Assert.All(received.Skip(1280 * 720), uv => Assert.Equal(128, uv));

                feature.Stop().GetAwaiter().GetResult();
                manager.Dispose();
            }
        }

        private sealed class FakeCamera : ISubscriber<CameraData>
        {
            private Action<CameraData> _callback;
            public bool Subscribed => Volatile.Read(ref _callback) != null;
            public void Subscribe(Action<CameraData> callback) => Volatile.Write(ref _callback, callback);
            public void Unsubscribe() => Volatile.Write(ref _callback, null);
            public void Send(CameraData data) => _callback(data);
        }

        private sealed class FixedConfig : IVirtualCameraConfigProvider
        {
            public FixedConfig(VirtualCameraConfig value) => Value = value;
            public VirtualCameraConfig Value { get; }
        }

        private sealed class Windows11 : IEnvironmentHelper
        {
            public bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion) => windowsVersion <= WindowsVersionEnum.Windows11;
            public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion) => windowsVersion >= WindowsVersionEnum.Windows11;
        }
    }
}
