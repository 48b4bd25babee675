using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.StreamEngine;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// The eye tracker as the program opens it (the stream stand-in's simulated tracker, without a
    /// licence key, as the program has none) and a configuration store (the TetConfig stand-in) in a
    /// fresh folder.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        public const string MonitorInstanceId = @"DISPLAY\SIM0001\4&1A2B3C&0&UID0";
        public readonly StreamEngineApi DevicesAndStreams;
        public readonly TemporaryDeviceAccessor DeviceAccessor;
        public readonly ICommandInterfaceManager CommandInterfaceManager;
        public readonly RecordingStatistics Statistics = new RecordingStatistics();
        private readonly StreamEngineWrapperFactory _wrapperFactory = new StreamEngineWrapperFactory(new ThreadCallerFactory());
        private readonly string _store = Path.Combine(Path.GetTempPath(), "configuration-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _trackingDevice;

        public Harness()
        {
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", _store);
            // The simulated tracker keeps an applied calibration for the whole process: each test
            // starts with a tracker that has none, like its fresh store.
            typeof(SimulatedEyeTracker).GetField("Calibration", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            DevicesAndStreams = new StreamEngineApi(new NoLicence(), new DefaultTimerFactory(), new UserNameProvider(), _wrapperFactory, false);
            DeviceAccessor = new TemporaryDeviceAccessor(DevicesAndStreams);
            // The tracking device library's command interface manager, registered as the program does.
            var builder = new ContainerBuilder();
            builder.RegisterInstance(DevicesAndStreams.Devices).ExternallyOwned();
            builder.RegisterAssemblyTypes(typeof(IStreamManager).Assembly).Where(t => t.Name == "CommandInterfaceManager").AsImplementedInterfaces();
            _trackingDevice = builder.Build();
            CommandInterfaceManager = _trackingDevice.Resolve<ICommandInterfaceManager>();

            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DeviceAccessor.Devices.Device.Uri?.OriginalString != SimulatedEyeTracker.Url)
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("The simulated eye tracker did not connect");
                Thread.Sleep(50);
            }
        }

        public IInternalDevice Device => DeviceAccessor.Devices.Device;

        public void Dispose()
        {
            CommandInterfaceManager.Dispose();
            _trackingDevice.Dispose();
            DevicesAndStreams.Dispose();
            _wrapperFactory.Dispose();
            if (Directory.Exists(_store)) Directory.Delete(_store, true);
        }
    }

    internal sealed class NoLicence : Tobii.Experience.Streaming.Definitions.ILicenseProvider
    {
        public string Key => string.Empty;
    }

    internal sealed class RecordingStatistics : IStatisticsRecorder
    {
        public readonly List<string> Keys = new List<string>();
        public void Record(string key, params object[] arguments) { lock (Keys) Keys.Add(key); }
        public void RecordOncePerSession(string key, params object[] arguments) => Record(key, arguments);
        public void Init(string applicationName, IStatisticsDatabasePath defaultDatabasePath, string path = "") { }
        public void Upload() { }
        public void SetTrackerId(string serialNumber) { }
        public void Dispose() { }
    }

    /// <summary>
    /// One display device with one 1920 x 1080 monitor, as the display utilities report it.
    /// </summary>
    internal sealed class OneMonitor : IDisplayUtilsNativeMethods, IScreenManager, IEdidDataInfoReader
    {
        private const string DisplayDevice = @"\\.\DISPLAY1";

        public Rectangle GetDisplayDeviceBounds(string monitorInstanceId) => monitorInstanceId == Harness.MonitorInstanceId ? new Rectangle(0, 0, 1920, 1080) : default(Rectangle);
        public string GetDisplayDeviceName(int index) => index == 0 ? DisplayDevice : null;
        public string GetMonitorDeviceName(string displayDeviceName, int index) => index == 0 ? DisplayDevice + @"\Monitor0" : null;
        public string GetMonitorByDeviceName(string monitorDeviceName) => Harness.MonitorInstanceId;
        public Size? TryGetMonitorSizeHint(string monitorInstanceId) => null;
        public Size GetNativeResolution(string monitorInstanceId) => new Size(1920, 1080);
        public bool IsMonitorRemovable(string monitorInstanceId) => false;
        public MonitorRotation GetMonitorRotation(string monitorInstanceId) => MonitorRotation.Identity;
        public void GetEdidData(string monitorInstanceId, out byte[] edidData) => edidData = null;

        public static readonly IScreenAndDisplayConfiguration Configuration = new ScreenAndDisplayConfiguration(new[]
        {
            new ScreenInformation("1", true, new Rectangle(0, 0, 1920, 1080), new Vector2(96, 96), new Vector2(96, 96), new Size(510, 290),
                new Vector2(3.8, 3.8), new Vector2(1, 1), new Rectangle(0, 0, 1920, 1040),
                new[] { new Tech.NETCommon.Displays.DisplayDevice("PhysicalDisplayDevice_0", Harness.MonitorInstanceId, false, new MonitorInfo(Harness.MonitorInstanceId, "MON_SIM0001", false, MonitorRotation.Identity, null)) },
                MonitorRotation.Identity)
        });

        public IScreenAndDisplayConfiguration Current => Configuration;
        public event EventHandler<ScreenAndDisplayConfigurationEventArgs> DisplaySettingsChanged;
        public void Dispose() { }

        public byte[] ReadRawEdidDataInfo(string deviceInstanceId) => null;
        public byte[] ReadRawEdidDataInfo(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData) => null;
        public EdidDataInfo ReadEdidDataInfo(string deviceInstanceId) => null;
        public EdidDataInfo ReadEdidDataInfo(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData) => null;
    }
}
