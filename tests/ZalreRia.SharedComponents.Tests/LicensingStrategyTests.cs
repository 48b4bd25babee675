using System;
using System.Collections.Generic;
using Tobii.Licensing;
using Xunit;
using ZalreRia.SharedComponents.EyeTrackerDevices;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;

namespace ZalreRia.SharedComponents.Tests
{
    public class LicensingStrategyTests
    {
        [Fact]
        public void RequestsALicenceWhileTheLicenceLibraryRefusesAndNoNamedTrackerIsConnected_AndPassesOnANamedTracker()
        {
            var licensingManager = new LicenceLibraryLicensingManager();
            var eyeTracker = new ConnectedEyeTracker();
            var licenceRequests = new List<bool>();
            using (var strategy = new Strategy(
                licensingManager,
                new DebugPassCondition(),
                new LicensePassCondition(licensingManager, QlmLicenseProduct.GazeViewerApp),
                new EyeTrackerDevicePassCondition(eyeTracker, EyeTrackerDeviceHelper.PCEye5)))
            {
                strategy.LicenseRequested += (sender, e) => licenceRequests.Add(e.RequestLicense);

                strategy.CheckConditions();
                eyeTracker.Connect("IS4 Large Peripheral");

                Assert.Equal(new[] { true }, licenceRequests);
                Assert.False(strategy.IsLicensed);

                eyeTracker.Connect("PCEye 5");

                Assert.Equal(new[] { true, false }, licenceRequests);
                Assert.True(strategy.IsLicensed);
            }
        }

        /// <summary>
        /// A strategy built like the programs' own: a debug, a licence and a device condition.
        /// </summary>
        private sealed class Strategy : LicensingStrategy
        {
            public Strategy(ILicensingManager licensingManager, params ILicensePassCondition[] passConditions)
                : base("Test", null, licensingManager)
            {
                foreach (var passCondition in passConditions)
                {
                    AddPassCondition(passCondition);
                }
            }
        }

        /// <summary>
        /// Reports the product licensed as the programs' managers do: only when the licence library
        /// validates a stored licence as Ok.
        /// </summary>
        private sealed class LicenceLibraryLicensingManager : ILicensingManager
        {
            private readonly ILicenseValidator _licenseValidator;
            private QlmLicenseProduct _product;

            public LicenceLibraryLicensingManager()
            {
                _licenseValidator = LicenseFactory.CreateLicenseValidator(new LicenseLogger(), LicenseBlobFactory.Create(QlmLicenseProduct.GazeViewerApp));
                _licenseValidator.RaiseLicenseStatusEvent += (sender, e) => LicenseFeatureChanged?.Invoke(this, new LicenseFeatureChangedEventArgs(
                    new LicenseFeature(_product, 0, 0)
                    {
                        IsEnabled = e.Status == LicenseStatusEventArgs.LicenseStatus.Ok || e.Status == LicenseStatusEventArgs.LicenseStatus.SustainedOkGraceOnline
                    }));
            }

            public event EventHandler<LicenseFeatureChangedEventArgs> LicenseFeatureChanged;

            public event EventHandler MonitorStarted;

            public event EventHandler MonitorPaused;

            public bool IsMonitoring => true;

            public ILicenseValidator CreateLicenseValidator() => _licenseValidator;

            public void MonitorLicense(QlmLicenseProduct product) => MonitorLicense(product, 0, 0);

            public void MonitorLicense(QlmLicenseProduct product, int featureSet, int featureId)
            {
                _product = product;
                _licenseValidator.ValidateStoredKeys();
            }

            public void PauseMonitor()
            {
            }

            public void ResumeMonitor()
            {
            }

            public void Dispose()
            {
            }
        }

        private sealed class ConnectedEyeTracker : ILicensingInformationProvider
        {
            public event EventHandler EyeTrackerChanged;

            public string EyeTrackerModel { get; private set; }

            public string EyeTrackerSerialNumber => null;

            public void Connect(string model)
            {
                EyeTrackerModel = model;
                EyeTrackerChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
