using System;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.ConfigurationFlows;
using Tobii.Configuration.Contract;
using Tobii.Configuration.MonitorMapping;
using Tobii.Tech.NETCommon.Displays;
using Xunit;

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// The display setup flow's result becomes the process exit code the launcher reads.
    /// </summary>
    public class ExitCodeTests
    {
        private static readonly EyeTrackerUrl Url = new EyeTrackerUrl("tobii-ttp://IS5SIM-000001");

        private sealed class Factory : IConfigurationFlowFactory
        {
            public Func<IConfigurationFlow> SetupDisplay;
            public IConfigurationFlow CreateSetupDisplayConfigurationFlow() => SetupDisplay();
            public IConfigurationFlow CreateCalibrationFlow(Common.Calibration.CalibrationType calibrationType) => throw new NotSupportedException();
            public IConfigurationFlow CreateNewProfileFlow() => throw new NotSupportedException();
            public IConfigurationFlow CreateResolveConfigurationFlow() => throw new NotSupportedException();
            public IConfigurationFlow CreateEyePositionFlow() => throw new NotSupportedException();
        }

        private sealed class Resolver : IFlowConfigurationResolver
        {
            public ResolveFlowConfiguration GetResolveFlowConfiguration() => throw new NotSupportedException();
            public Common.Calibration.CalibrationConfiguration GetCalibrationConfiguration(Common.Calibration.CalibrationType calibrationType) => throw new NotSupportedException();
            public EyePositioningFlowConfiguration GetEyePositioningConfiguration() => throw new NotSupportedException();
            public SetupDisplayFlowConfiguration GetDisplaySetupConfiguration() => new SetupDisplayFlowConfiguration(Url, Harness.MonitorInstanceId);
        }

        /// <summary>
        /// Ends the mapping it is started with at once, with the given result.
        /// </summary>
        private sealed class Mapping : IMappingModel
        {
            private readonly MappingResult _result;
            public Mapping(MappingResult result) { _result = result; }
            public event EventHandler<GenericEventArgs<MappingResult>> Completed;
            public string SelectedPhysicalMonitorInstanceId => Harness.MonitorInstanceId;
            public void StartMapping(EyeTrackerUrl eyeTrackerUrl, string persistedMonitorInstanceId) => Completed?.Invoke(this, new GenericEventArgs<MappingResult>(_result));
            public void Close() { }
            public void Dispose() { }
        }

        private sealed class Screens : Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider
        {
            public IScreenAndDisplayConfiguration Current => OneMonitor.Configuration;
            public event EventHandler<Tobii.EyeX.Interaction.TemporaryCommon.TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged;
            public int TrackedScreenIndex => 0;
            public void Dispose() { }
        }

        [Theory]
        [InlineData(MappingResult.Success, ConfigurationResult.Success)]
        [InlineData(MappingResult.Aborted, ConfigurationResult.Aborted)]
        [InlineData(MappingResult.FatalError, ConfigurationResult.ConfigurationError)]
        public void TheDisplaySetupResultIsTheExitCode(MappingResult mappingResult, ConfigurationResult expected)
        {
            var statistics = new RecordingStatistics();
            var monitor = new OneMonitor();
            var factory = new Factory
            {
                SetupDisplay = () => new SetupDisplayFlow(new VirtualScreen(monitor), new Mapping(mappingResult), new Resolver(), statistics, new Screens())
            };
            var closed = false;
            var exitCode = Environment.ExitCode;
            try
            {
                Assert.True(ApplicationConfiguration.TryParse(new[] { "-S" }, out var configuration));
                using (var mainModel = new MainModel(factory))
                {
                    mainModel.Close += (sender, args) => closed = true;
                    mainModel.Run(configuration);
                }

                Assert.True(closed);
                Assert.Equal((int)expected, Environment.ExitCode);
                // Only a completed setup records the display configuration it was completed on.
                Assert.Equal(mappingResult == MappingResult.Success, statistics.Keys.Contains("settings.system.trackedscreen.info"));
            }
            finally
            {
                Environment.ExitCode = exitCode;
            }
        }
    }
}
