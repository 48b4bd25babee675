using System;
using System.Collections.Generic;
using Tobii.GazeViewer.Common.Licensing;
using Xunit;
using ZalreRia.SharedComponents.Computer;
using ZalreRia.SharedComponents.EyeTrackerDevices;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;

namespace Tobii.GazeViewer.Common.Tests
{
    public class GazeViewerLicensingTests
    {
        public GazeViewerLicensingTests()
        {
            // The strategy's icon is a pack URI, a scheme the WPF runtime registers in the program.
            if (!UriParser.IsKnownScheme("pack"))
            {
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }
        }

        [Fact]
        public void RefusesWithoutALicenceOrNamedDevice_PassesOnANamedTrackerAndThenStopsQueryingTheLicence()
        {
            var eyeTracker = new EyeTracker();
            var licenceRequests = new List<bool>();
            using (var licensingManager = new LicensingManager())
            using (var strategy = new GazeViewerLicensingStrategy(
                licensingManager,
                new LicensePassCondition(licensingManager, QlmLicenseProduct.GazeViewerApp),
                new DevicePassCondition(DeviceType.Satellite),
                new EyeTrackerDevicePassCondition(new LicensingInformationProvider(eyeTracker), EyeTrackerDeviceHelper.PCEye5)))
            {
                strategy.LicenseRequested += (sender, e) => licenceRequests.Add(e.RequestLicense);

                strategy.CheckConditions();
                eyeTracker.Connect("IS4 Large Peripheral");

                Assert.Equal(new[] { true }, licenceRequests);
                Assert.False(strategy.IsLicensed);
                Assert.True(licensingManager.IsMonitoring);

                eyeTracker.Connect("PCEye 5");

                Assert.Equal(new[] { true, false }, licenceRequests);
                Assert.True(strategy.IsLicensed);
                Assert.False(licensingManager.IsMonitoring);
            }
        }

        private sealed class EyeTracker : IEyeTrackerIdentificationProvider
        {
            public event EventHandler<EyeTrackerIdentificationChangedEventArgs> IdentificationChanged;

            public string SerialNumber => string.Empty;

            public string Model { get; private set; }

            public void Connect(string model)
            {
                Model = model;
                IdentificationChanged?.Invoke(this, new EyeTrackerIdentificationChangedEventArgs(SerialNumber, model));
            }
        }
    }
}
