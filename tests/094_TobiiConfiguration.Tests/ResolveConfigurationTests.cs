using System;
using System.Collections.Generic;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.ConfigurationFlows;
using Tobii.Configuration.Contract;
using Tobii.Configuration.InteractionEngine;
using Tobii.Configuration.Storage;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.EyeX.Config;
using Xunit;

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// The resolve flow reads the configuration status from the simulated tracker and the store,
    /// and runs the flows it needs one after the other.
    /// </summary>
    public class ResolveConfigurationTests : IDisposable
    {
        private readonly Harness _harness = new Harness();

        public void Dispose() => _harness.Dispose();

        private sealed class Flow : IConfigurationFlow
        {
            private readonly Action _run;
            public Flow(FlowType type, Action run) { Type = type; _run = run; }
            public event EventHandler<ConfigurationResultEventArgs> Done;
            public FlowType Type { get; }
            public void Run(EyeTrackerUrl eyeTrackerUrl)
            {
                _run();
                Done?.Invoke(this, new ConfigurationResultEventArgs(ConfigurationResult.Success));
            }
            public void Dispose() { }
        }

        private sealed class Flows : IConfigurationFlowFactory
        {
            public readonly List<string> Created = new List<string>();
            public Action SetupDisplay;
            public IConfigurationFlow CreateSetupDisplayConfigurationFlow() { Created.Add("SetupDisplay"); return new Flow(FlowType.SetupDisplay, SetupDisplay); }
            public IConfigurationFlow CreateCalibrationFlow(CalibrationType calibrationType) { Created.Add("Calibration"); return new Flow(FlowType.Calibrate, () => { }); }
            public IConfigurationFlow CreateNewProfileFlow() { Created.Add("NewProfile"); return new Flow(FlowType.CreateNewProfile, () => { }); }
            public IConfigurationFlow CreateResolveConfigurationFlow() => throw new NotSupportedException();
            public IConfigurationFlow CreateEyePositionFlow() => throw new NotSupportedException();
        }

        [Fact]
        public void ATrackerWithoutItsMonitorIsSetUpAndThenCalibratedForANewProfile()
        {
            using (var configurationManager = new ConfigurationManager(new ConfigurationProvider()))
            {
                var monitor = new OneMonitor();
                var deviceState = new DeviceStateProvider(configurationManager, _harness.DeviceAccessor, monitor, _harness.CommandInterfaceManager, monitor);
                var flows = new Flows
                {
                    // The display setup gives the tracker its monitor.
                    SetupDisplay = () => _harness.Device.SetDisplayId(new DisplayId(Harness.MonitorInstanceId, "", "1", "1.0"))
                };
                var resolve = new ResolveConfigurationFlow(flows, new SimpleInvoker(), new FlowConfigurationResolver(deviceState), deviceState);
                ConfigurationResult? result = null;
                resolve.Done += (sender, args) => result = args.ConfigurationResult;

                // The tracker was set up for a monitor that is no longer connected.
                _harness.Device.SetDisplayId(new DisplayId(@"DISPLAY\GONE0001\1", "", "1", "1.0"));
                Assert.True(deviceState.TryGetEyeTrackingConfigurationStatus(out var status));
                Assert.Equal(ConfigurationStatus.MonitorIdError, status);
                resolve.Run(null);

                // Then the tracker has no calibration and the store no current profile.
                Assert.Equal(new[] { "SetupDisplay", "NewProfile" }, flows.Created);
                Assert.Equal(ConfigurationResult.Success, result);
            }
        }

        [Fact]
        public void ADisplaySetupThatLeavesTheTrackerWithoutItsMonitorEndsWithAnError()
        {
            using (var configurationManager = new ConfigurationManager(new ConfigurationProvider()))
            {
                var monitor = new OneMonitor();
                var deviceState = new DeviceStateProvider(configurationManager, _harness.DeviceAccessor, monitor, _harness.CommandInterfaceManager, monitor);
                // The display setup ends, but the tracker still has no connected monitor.
                var flows = new Flows { SetupDisplay = () => { } };
                var resolve = new ResolveConfigurationFlow(flows, new SimpleInvoker(), new FlowConfigurationResolver(deviceState), deviceState);
                ConfigurationResult? result = null;
                resolve.Done += (sender, args) => result = args.ConfigurationResult;

                _harness.Device.SetDisplayId(new DisplayId(@"DISPLAY\GONE0001\1", "", "1", "1.0"));
                resolve.Run(null);

                // No profile or calibration flow runs, and the caller is not told of success.
                Assert.Equal(new[] { "SetupDisplay" }, flows.Created);
                Assert.Equal(ConfigurationResult.Error, result);
            }
        }
    }
}
