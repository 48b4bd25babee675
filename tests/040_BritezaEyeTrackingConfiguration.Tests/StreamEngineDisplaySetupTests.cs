using System;
using System.Reflection;
using System.Windows;
using Briteza.Common.Devices.Screen;
using Briteza.Common.Logging;
using Briteza.Common.Models.Displays;
using Briteza.EyeTracking.Configuration.DisplaySetup;
using Briteza.EyeTracking.Core.EyeTracker;
using Briteza.EyeTracking.Core.EyeTracker.DeviceInformation;
using Briteza.EyeTracking.Core.EyeTracker.StreamEngine;
using Briteza.EyeTracking.Core.Utils.Exceptions.Storage;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.StreamEngine.Simulation;
using Xunit;

namespace Briteza.EyeTracking.Configuration.Tests
{
    public class StreamEngineDisplaySetupTests : IDisposable
    {
        private sealed class NullLog : ILog
        {
            public void Trace(string message) { }
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warn(string message, Exception ex = null) { }
            public void Error(string message, Exception ex = null) { }
            public void Fatal(string message, Exception ex = null) { }
        }

        private sealed class Tracker : IStreamEngineEyeTracker
        {
            public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
            public Tobii.StreamEngine.Net.IEyeTracker NativeEyeTracker { get; set; }
            public IEyeTrackerDeviceInformation DeviceInformation => null;

            public void Disconnect()
            {
                NativeEyeTracker = null;
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(false, null));
            }
        }

        private sealed class ScreenProvider : IScreenProvider
        {
            public Display Screen { get; set; } = new Display { DeviceName = @"\\.\DISPLAY1" };
            public event EventHandler<ScreenChangedEventArgs> ScreenChanged;

            public void ChangeTo(string deviceName)
            {
                Screen = new Display { DeviceName = deviceName };
                ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(Screen));
            }
        }

        private readonly Tobii.StreamEngine.Net.IEyeTracker _device;
        private readonly Tracker _tracker = new Tracker();
        private readonly ScreenProvider _screens = new ScreenProvider();
        private readonly IDisplaySetup _setup;

        public StreamEngineDisplaySetupTests()
        {
            EyeTrackerFactory.Init();
            _device = EyeTrackerFactory.Create(SimulatedEyeTracker.Url);
            _tracker.NativeEyeTracker = _device;
            // The tracker's stored offset, which Apply replaces with the one it is given.
            SimulatedEyeTracker.GeometryMounting = new tobii_geometry_mounting_t
            {
                external_offset_mm_xyz = new TobiiVector3 { x = 99, y = 99, z = 99 }
            };
            // StreamEngineDisplaySetup is internal: the library's configurator creates it.
            _setup = (IDisplaySetup)Activator.CreateInstance(typeof(IDisplaySetup).Assembly.GetType("Briteza.EyeTracking.Configuration.StreamEngine.StreamEngineDisplaySetup"),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new NullLog(), _tracker, _screens }, null);
        }

        public void Dispose()
        {
            _setup.Dispose();
            _device.Dispose();
            EyeTrackerFactory.Terminate();
        }

        private static Display Monitor() => new Display
        {
            DeviceName = @"\\.\DISPLAY1",
            MonitorId = "DEL4085",
            PhysicalSize = new Size(510, 290)
        };

        /// <summary>
        /// Apply(deviceName, size, ...) first looks the display up among the Windows desktop's displays, which
        /// this machine does not have; the test enters right after that lookup, at the step it hands on to.
        /// </summary>
        private void Apply(Display display, Offset offset)
        {
            var apply = _setup.GetType().GetMethod("Apply", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(DisplaySetupData) }, null);
            try
            {
                apply.Invoke(_setup, new object[] { new DisplaySetupData { Display = display, Offset = offset } });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        [Fact]
        public void ApplyWritesTheDisplayAreaAndIdThatTheTrackerThenReturns()
        {
            Apply(Monitor(), new Offset(10, -5, 20));

            Assert.Equal(tobii_error_t.TOBII_ERROR_NO_ERROR, Interop.tobii_get_display_area(_device.Context, out var area));
            Assert.Equal(510f, area.top_right_mm_xyz.x - area.top_left_mm_xyz.x);
            Assert.Equal(290f, area.top_left_mm_xyz.y - area.bottom_left_mm_xyz.y);
            // The display's bottom edge is centred on the given offset, not on the tracker's stored one.
            Assert.Equal(10f - 255f, area.bottom_left_mm_xyz.x);
            Assert.Equal(-5f, area.bottom_left_mm_xyz.y);
            Assert.Equal(20f, area.bottom_left_mm_xyz.z);

            Assert.Equal(tobii_error_t.TOBII_ERROR_NO_ERROR, Interop.tobii_get_display_id(_device.Context, out var displayId));
            Assert.Equal(@"DEL4085#\\.\DISPLAY1", displayId);
        }

        [Fact]
        public void ApplyWithoutAConnectedTrackerFailsAndWritesNothing()
        {
            Apply(Monitor(), new Offset());
            _tracker.Disconnect();
            var other = Monitor();
            other.PhysicalSize = new Size(300, 200);

            var error = Assert.Throws<EyeTrackingException>(() => Apply(other, new Offset()));

            Assert.Equal(tobii_error_t.TOBII_ERROR_NOT_AVAILABLE, error.Error);
            Interop.tobii_get_display_area(_device.Context, out var area);
            Assert.Equal(510f, area.top_right_mm_xyz.x - area.top_left_mm_xyz.x);
        }

        [Fact]
        public void DisplayChangedCarriesTheAppliedDisplayWhenTheScreenNameChanges()
        {
            var display = Monitor();
            Apply(display, new Offset());
            DisplayChangedEventArgs raised = null;
            var count = 0;
            _setup.DisplayChanged += (sender, e) => { raised = e; count++; };

            _screens.ChangeTo(@"\\.\DISPLAY1");
            _screens.ChangeTo(@"\\.\DISPLAY2");

            Assert.Equal(1, count);
            Assert.Same(display, raised.Display);
            Assert.Equal(@"\\.\DISPLAY2", _setup.DeviceName);
        }
    }
}
