using System;
using System.Collections.Generic;
using Xunit;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Common.Licensing;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;

namespace ZalreRia.EyeAssist.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// Windows Control's licence and trial conditions, as the gaze-control program adds them, while
        /// the licence library (its stand-in) refuses every licence.
        /// </summary>
        [Fact]
        public void WindowsControlIsNotLicensedWhileTheLicenceLibraryRefuses()
        {
            using (var serverManager = new ServerManager(new Log(), "Licensing test", new SettingsCallback()))
            using (var licensingManager = new LicensingManager(serverManager))
            using (var strategy = new Strategy(licensingManager))
            {
                var requests = new List<bool>();
                strategy.LicenseRequested += (sender, e) => requests.Add(e.RequestLicense);

                strategy.CheckConditions();

                Assert.Equal(new[] { true }, requests);
                Assert.False(strategy.IsLicensed);
                Assert.False(strategy.LicenceCondition.IsPass);
                Assert.True(licensingManager.IsMonitoring);
            }
        }

        private sealed class Strategy : EyeAssistLicensingStrategy
        {
            public Strategy(ILicensingManager licensingManager)
                : base("Windows Control", null, licensingManager)
            {
                LicenceCondition = new LicensePassCondition(licensingManager, QlmLicenseProduct.WindowsControl);
                AddPassCondition(LicenceCondition);
                AddPassCondition(new WindowsControlTrialPassCondition());
            }

            public LicensePassCondition LicenceCondition { get; private set; }
        }

        private sealed class Log : ILog
        {
            public void Debug(string message)
            {
            }

            public void Info(string message)
            {
            }

            public void Warn(string message, Exception exception = null)
            {
            }

            public void Error(string message, Exception exception = null)
            {
            }
        }
    }
}
