using System;
using System.Collections.Generic;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.ConfigurationFlows;
using Tobii.Configuration.Contract;
using Xunit;

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// The command line as the program reads it (ApplicationConfiguration) and the flow MainModel
    /// has the factory create for it. The calibration flows hold the WPF eye positioning view
    /// model, which Mono cannot load, so the factory records what it is asked for.
    /// </summary>
    public class CommandLineTests
    {
        private sealed class RecordingFactory : IConfigurationFlowFactory
        {
            public readonly List<string> Created = new List<string>();
            public IConfigurationFlow CreateSetupDisplayConfigurationFlow() { Created.Add("SetupDisplay"); return null; }
            public IConfigurationFlow CreateCalibrationFlow(CalibrationType calibrationType) { Created.Add("Calibration"); CalibrationType = calibrationType; return null; }
            public CalibrationType? CalibrationType;
            public IConfigurationFlow CreateNewProfileFlow() { Created.Add("NewProfile"); return null; }
            public IConfigurationFlow CreateResolveConfigurationFlow() { Created.Add("Resolve"); return null; }
            public IConfigurationFlow CreateEyePositionFlow() { Created.Add("EyePosition"); return null; }
        }

        [Theory]
        [InlineData("-C", "Calibration", CalibrationType.Recalibration)]
        [InlineData("-N", "NewProfile", null)]
        [InlineData("-S", "SetupDisplay", null)]
        [InlineData("-R", "Resolve", null)]
        [InlineData("-G", "Calibration", CalibrationType.GuestCalibration)]
        public void EachSwitchRunsItsFlow(string argument, string expectedFlow, CalibrationType? expectedCalibrationType)
        {
            Assert.True(ApplicationConfiguration.TryParse(new[] { argument }, out var configuration));
            var factory = new RecordingFactory();

            using (var mainModel = new MainModel(factory))
            {
                mainModel.Run(configuration);
            }

            Assert.Equal(new[] { expectedFlow }, factory.Created);
            Assert.Equal(expectedCalibrationType, factory.CalibrationType);
        }

        [Fact]
        public void SwitchesWithoutAFlowAreRejectedAndNoSwitchResolves()
        {
            Assert.False(ApplicationConfiguration.TryParse(new[] { "-E" }, out _));
            Assert.False(ApplicationConfiguration.TryParse(new[] { "-C", "not a url" }, out _));

            Assert.True(ApplicationConfiguration.TryParse(new string[0], out var configuration));
            Assert.Equal(FlowType.ResolveConfiguration, configuration.FlowType);

            Assert.True(ApplicationConfiguration.TryParse(new[] { "tobii-ttp://IS5SIM-000001", "-S" }, out configuration));
            Assert.Equal(FlowType.SetupDisplay, configuration.FlowType);
            Assert.Equal(new EyeTrackerUrl("tobii-ttp://IS5SIM-000001"), configuration.EyeTrackerUrl);
        }
    }
}
