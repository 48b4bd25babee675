using System;
using System.Threading;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Streaming.WindowsAdapter.VCamState;
using Tobii.Tech.NETCommon.Threading;
using VCamInterfaceWrapper;
using Xunit;

namespace Tobii.Experience.Streaming.Api.Tests
{
    public class VirtualCameraFeatureApiTests
    {
        [Fact]
        public void StartingTheVirtualCameraWithTheShippedConfigConnectsToTheDriverOnceAClientStartsIt()
        {
            // The virtual camera parts as the interaction app's CoreInstaller registers them; only
            // the Windows version (read from ntdll) is given.
            var config = new ResourceVirtualCameraConfigProvider();
            var manager = new VCamInterfaceManager(config, new VCamInterface(),
                new VCamStateWatcher(new EventWaitHandleWrapper()), new Windows11());
            var host = new AvatarHost(new CommunicationApiFactory(), new AvatarProcessLocator(), new AvatarProcessRunner());
            using (var harness = new Harness(null, new Windows11(), manager, host))
            {
                var camera = harness.Api.VirtualCameraFeature;
                var active = false;
                camera.VirtualCameraActive += (_, started) => Volatile.Write(ref active, started);
                camera.Start().GetAwaiter().GetResult();

                // The driver's events, as the driver creates them when a client opens the camera.
                var eventName = @"Global\" + config.Value.EventName;
                using (var started = new EventWaitHandle(false, EventResetMode.AutoReset, eventName + "_StartEvent"))
                using (new EventWaitHandle(false, EventResetMode.AutoReset, eventName + "_StopEvent"))
                using (new EventWaitHandle(false, EventResetMode.AutoReset, eventName + "_InitEvent"))
                {
                    started.Set();
                    Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref active), TimeSpan.FromSeconds(10)));
                    // The camera Start created in the driver stand-in was found and selected.
                    Assert.True(manager.Connected);

                    camera.Stop().GetAwaiter().GetResult();
                    manager.Dispose();
                }
            }
        }

        private sealed class Windows11 : IEnvironmentHelper
        {
            public bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion) => windowsVersion <= WindowsVersionEnum.Windows11;
            public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion) => windowsVersion >= WindowsVersionEnum.Windows11;
        }
    }
}
