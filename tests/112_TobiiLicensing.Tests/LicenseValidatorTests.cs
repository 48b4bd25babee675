using System;
using System.Collections.Generic;
using Xunit;

namespace Tobii.Licensing.Tests
{
    public class LicenseValidatorTests : IDisposable
    {
        private readonly LicenseBlob _blob = new LicenseBlob(3, "Validator Test " + Guid.NewGuid().ToString("N"), null, null, null, "2.5", null, false, StorageStrategy.QlmRegistry);
        private readonly ILicenseValidator _validator;
        private readonly List<LicenseStatusEventArgs> _events = new List<LicenseStatusEventArgs>();

        public LicenseValidatorTests()
        {
            _validator = LicenseFactory.CreateLicenseValidator(new NullLogger(), _blob);
            _validator.RaiseLicenseStatusEvent += (sender, e) => _events.Add(e);
        }

        public void Dispose()
        {
            _validator.Dispose();
        }

        [Fact]
        public void AStoredKeyTheServerRefusesIsReportedInvalidOnceAndForgotten()
        {
            using (var wrapper = LicenseFactory.CreateLicenseObjectWrapper(new NullLogger(), _blob, "KEY-1"))
            {
                wrapper.StoreKeys("KEY-1", "COMPUTER-KEY-1");
                Assert.Single(wrapper.ReadLicenseKeysFromDisk());
            }

            _validator.ValidateStoredKeys();

            // The re-activation in between stays silent; only the final evaluation is reported.
            var status = Assert.Single(_events);
            Assert.Equal(LicenseStatusEventArgs.LicenseStatus.Invalid, status.Status);
            Assert.Equal("KEY-1", status.ActivationKey);
            Assert.Empty(_validator.Licenses);
            using (var wrapper = LicenseFactory.CreateLicenseObjectWrapper(new NullLogger(), _blob))
            {
                Assert.Empty(wrapper.ReadLicenseKeysFromDisk());
            }
        }

        [Fact]
        public void AKeyPairThatWasNeverActivatedIsNotAcceptedAndEnablesNoFeature()
        {
            _validator.CheckKeys("KEY-2", "MADE-UP-COMPUTER-KEY");

            Assert.Equal(LicenseStatusEventArgs.LicenseStatus.Invalid, Assert.Single(_events).Status);
            Assert.False(_validator.IsFeatureEnabled(0, 1));
            _events.Clear();
            _validator.ValidateStoredKeys();
            Assert.Equal(LicenseStatusEventArgs.LicenseStatus.None, Assert.Single(_events).Status);
        }

        private class NullLogger : ILicenseLogger
        {
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warning(string message) { }
            public void Error(string message) { }
        }
    }
}
